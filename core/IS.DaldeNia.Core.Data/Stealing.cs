/*
 * Stolen-vehicle record in StealingSet: description, owner, plate, aggregate numbers, and the PSM
 * and SVR documents, with dates of theft and return. Two read-only properties format the document
 * series and numbers, and IsSelected lives only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class Stealing
    {
        public long Id { get; set; }
        public long? Inspectorate_Id { get; set; }
        public virtual Inspectorate Inspectorate { get; set; }
        public string Mark { get; set; }
        public string CarName { get; set; }
        public string Color { get; set; }
        public string OwnerName { get; set; }
        public string GrzNumber { get; set; }
        public string VIN { get; set; }
        public string EngineNumber { get; set; }
        public string WorkNumber { get; set; }
        public string TransmissionNumber { get; set; }
        public string MainAxleNumber { get; set; }
        public string OtherAxleNumber { get; set; }
        public string PsmSerie { get; set; }
        public int? PsmNumber { get; set; }
        public string SvrSerie { get; set; }
        public int? SvrNumber { get; set; }
        public DateTime? DateStealing { get; set; }
        public DateTime? DateReturn { get; set; }

        /// <summary>
        /// Not mapped, so this selection flag is never stored and is false on every freshly loaded
        /// row.
        /// </summary>
        [NotMapped]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Серия и номер ПСМ: серия, пробел, номер до шести цифр нулями ("АА 001234").
        /// </summary>
        public string PsmSerieNumber
        {
            // Example: serie "ТТ" with number 17 gives "ТТ 000017". A null number leaves "ТТ "
            // with a trailing space, a null serie yields a leading space, and numbers of more than
            // six digits are not cut.
            get { return PsmSerie + " " + (PsmNumber.HasValue ? PsmNumber.Value.ToString().PadLeft(6, '0') : null); }
        }

        /// <summary>
        /// Серия и номер СВР в том же виде, что и ПСМ.
        /// </summary>
        public string SvrSerieNumber
        {
            get { return SvrSerie + " " + (SvrNumber.HasValue ? SvrNumber.Value.ToString().PadLeft(6, '0') : null); }
        }
    }
}
