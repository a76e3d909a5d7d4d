/*
 * Row shape of vwGibddDeprivation: the person fields of GibddDeprivation plus a nullable int
 * InspectorateCode, which has the same type as Inspectorate.Code.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.Stealing.Views
{
    /// <summary>
    /// Представление vwGibddDeprivation
    /// </summary>
    public class GibddDeprivationView
    {
        public long Id { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }
        public int? InspectorateCode { get; set; }
    }
}
