/*
 * Car entity in table CarSet: VIN, series and number of the discarded PSM and SVR, and its
 * deregistration operations, which are joined through their Car_Id.
 */
using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    public class Car
    {
        public long Id { get; set; }
        public string VIN { get; set; }
        public string DiscardPsmSerie { get; set; }
        public int? DiscardPsmNumber { get; set; }
        public string DiscardSvrSerie { get; set; }
        public int? DiscardSvrNumber { get; set; }
        public virtual ICollection<CarDeregistrationOperation> CarDeregistrationOperation { get; set; }
    }
}
