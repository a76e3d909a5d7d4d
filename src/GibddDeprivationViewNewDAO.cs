/*
 * Builds the SQL for the licence-deprivation list, optionally narrowed to one person. The query
 * text is always a plain SELECT over vwGibddDeprivation; the person filters are recorded on the
 * query parameter through AddSearchByField rather than written into the SQL.
 */
using IS.DaldeNia.Core.Data.Domain.Stealing.Views;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using Taltator = IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
namespace IS.DaldeNia.DAL.Stealing
{
    using Taltator = IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
    using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
    using System;
    using IS.DaldeNia.Platform.Core.Data.Consts;

    /// <summary>
    /// Представление списка лишений ВУ
    /// </summary>
    public class GibddDeprivationViewNewDAO: AbstractViewSelectedItemsDAO<GibddDeprivationView>
    {
        public GibddDeprivationViewNewDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        { }

        protected override string GetCheckedQueryString(BaseQueryParam param)
        {
            // Представление лишений ВУ
            string result = @"SELECT * FROM vwGibddDeprivation";

            // Only a GibddDeprivationByPersonQueryParam with IsByPerson set adds filters; any
            // other parameter gets the unfiltered view and no validation.
            var deprParam = param as GibddDeprivationByPersonQueryParam;
            if(deprParam != null)
                if (deprParam.IsByPerson)
                {
                    // Each name part and the birth date becomes an equality filter only when
                    // supplied, so a blank middle name simply drops that condition.
                    if (!string.IsNullOrWhiteSpace(deprParam.Surname))
                        param.AddSearchByField("Surname", TypeTableFilterConsts.EQUALS, deprParam.Surname);

                    if (!string.IsNullOrWhiteSpace(deprParam.Firstname))
                        param.AddSearchByField("Firstname", TypeTableFilterConsts.EQUALS, deprParam.Firstname);

                    if (!string.IsNullOrWhiteSpace(deprParam.Middlename))
                        param.AddSearchByField("Middlename", TypeTableFilterConsts.EQUALS, deprParam.Middlename);

                    if (deprParam.PersonBirthDate != null)
                        param.AddSearchByField("BirthDate", TypeTableFilterConsts.EQUALS, deprParam.PersonBirthDate);

                    // Surname, first name and birth date are required and middle name is optional;
                    // missing any required one throws instead of returning SQL.
                    if (string.IsNullOrWhiteSpace(deprParam.Surname) || string.IsNullOrWhiteSpace(deprParam.Firstname) || deprParam.PersonBirthDate == null)
                        throw new Exception("Для запроса лишений по лицу параметры фамилия, имя и дата рождения обязательны.");
                }

            return result;
        }
    }
}
