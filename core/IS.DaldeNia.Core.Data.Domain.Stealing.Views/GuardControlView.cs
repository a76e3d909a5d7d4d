/*
 * Row shape of vwGuardControl: a guard-control entry's name, INN, note and birth date, plus a
 * nullable int inspectorate code.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.Stealing.Views
{
    /// <summary>
    /// Представление vwGuardControl
    /// </summary>
    public class GuardControlView
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string INN { get; set; }
        public string Note { get; set; }
        public DateTime? BirthDate { get; set; }
        public int? InspectorateCode { get; set; }
    }
}
