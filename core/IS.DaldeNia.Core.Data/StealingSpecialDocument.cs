/*
 * Stolen special-document range in StealingSpecialDocumentSet: subtype, series and numbers from
 * StartNumber to EndNumber, with theft and return dates. The subtype's SpecialDocumentType_Id
 * gives the kind, whose values PlatformSpecialDocumentTypeConsts names.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class StealingSpecialDocument
    {
        public long Id { get; set; }
        public long? Inspectorate_Id { get; set; }
        public virtual Inspectorate Inspectorate { get; set; }
        public long? Subtype_Id { get; set; }
        public virtual Subtype Subtype { get; set; }
        public string Serie { get; set; }
        public int StartNumber { get; set; }
        public int EndNumber { get; set; }
        public DateTime? DateStealing { get; set; }
        public DateTime? DateReturn { get; set; }
        public long? Operation_Id { get; set; }
        public string IsLostMshType { get; set; }

        /// <summary>
        /// Not mapped: a list selection flag that is never stored and is false after each load.
        /// </summary>
        [NotMapped]
        public bool IsSelected { get; set; }
    }
}
