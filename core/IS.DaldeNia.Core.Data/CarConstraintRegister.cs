/*
 * Constraint-register entry stored in CarConstraintRegisterSet: owner, plate, PSM and SVR
 * documents and aggregate numbers of a vehicle, with the dates the constraint was set and removed.
 * Inspectorate_Id is read as the foreign key of Inspectorate by UnitOfWork's underscore naming
 * rule.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class CarConstraintRegister
    {
        public long Id { get; set; }
        public long? Inspectorate_Id { get; set; }
        public virtual Inspectorate Inspectorate { get; set; }
        public string OwnerName { get; set; }
        public string GrzNumber { get; set; }
        public string PsmSerie { get; set; }
        public int? PsmNumber { get; set; }
        public string SvrSerie { get; set; }
        public int? SvrNumber { get; set; }
        public string WorkNumber { get; set; }
        public string EngineNumber { get; set; }
        public string TransmissionNumber { get; set; }
        public string MainAxleNumber { get; set; }
        public DateTime? DateConstraint { get; set; }
        public DateTime? DateRemoval { get; set; }
    }
}
