/*
 * Supplies the query for the newer guard-control list view: a plain SELECT over vwGuardControl
 * with no filter of its own.
 */
using IS.DaldeNia.Core.Data.Domain.Stealing.Views;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using IS.DaldeNia.Platform.DAL.Common;
using Taltator = IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.Stealing
{
    using Taltator = IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

    /// <summary>
    /// Представление списка Контроля охраны ПК
    /// </summary>
    public class GuardControlViewNewDAO : AbstractViewDAO<GuardControlView>
    {
        public GuardControlViewNewDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        { }

        /// <summary>
        /// param is never read, so every query parameter produces the same SQL text.
        /// </summary>
        protected override string GetMainQueryString(BaseQueryParam param)
        {
            // Представление Контроля охраны ПК
            string result = @"SELECT * FROM vwGuardControl";

            return result;
        }
    }
}
