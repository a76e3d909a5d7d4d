/*
 * List row with the key, inspectorate, owner, plate and both dates of a constraint-register entry,
 * plus an IsChecked flag that CarConstraintRegister lacks; it is not among UnitOfWork's entity
 * types.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Строка представления vwCarConstraintRegister с отметкой выбора.
    /// </summary>
    public class CarConstraintRegisterView
    {
        public long Id { get; set; }
        public bool IsChecked { get; set; }
        public long? Inspectorate_Id { get; set; }
        public string OwnerName { get; set; }
        public string GrzNumber { get; set; }
        public DateTime? DateConstraint { get; set; }
        public DateTime? DateRemoval { get; set; }
    }
}
