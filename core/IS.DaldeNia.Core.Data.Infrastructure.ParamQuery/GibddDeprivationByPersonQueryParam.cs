/*
 * Holds a person's surname, first name, middle name and optional birth date, with a flag for
 * selecting by that person, next to the search fields inherited from BaseQueryParam.
 */
using System;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Параметры запроса лишений ВУ; IsByPerson - отбор по лицу.
    /// </summary>
    public class GibddDeprivationByPersonQueryParam : BaseQueryParam
    {
        public bool IsByPerson { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? PersonBirthDate { get; set; }
    }
}
