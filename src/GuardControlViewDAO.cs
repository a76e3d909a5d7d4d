/*
 * Backs the guard-control register list with the vwGuardControl view, ordered by InspectorateCode
 * and logged under the GuardControl report name, and overrides GetAll with a raw query.
 */
using IS.DaldeNia.Core.Data.Domain.Stealing.Views;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using Taltator = IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.DAL.Stealing
{
    /// <summary>
    /// Представление списка Контроля охраны ПК
    /// </summary>
    public class GuardControlViewDAO : AbstractRegisterDAO<GuardControlView>
    {
        public GuardControlViewDAO(UnitOfWorkBase context)
            : base(context)
        { }

        /// <summary>
        /// Имя источника данных для журнала
        /// </summary>
        protected override string registerName
        {
            get { return LogReportConsts.GuardControl; }
        }

        /// <summary>
        /// Имя представления в БД
        /// </summary>
        protected override string viewName
        {
            get { return "vwGuardControl"; }
        }

        protected override string orderBy
        {
            get { return "InspectorateCode"; }
        }

        public override List<GuardControlView> GetAll()
        {
            // The inspectorate parameter is always null, so ISNULL({0}, InspectorateCode) reduces
            // to InspectorateCode = InspectorateCode: no inspectorate narrowing is applied, though
            // a row whose InspectorateCode is NULL fails that equality and is left out. The
            // closing parenthesis separates the condition from ORDER BY.
            return _unitOfWork.ExecuteQuery<GuardControlView>(
                "SELECT * FROM " + viewName + " WHERE InspectorateCode = ISNULL({0}, InspectorateCode)" +
                "ORDER BY " + orderBy,
                (int?)null).
                ToList();
        }
    }
}
