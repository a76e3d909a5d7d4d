/*
 * Limitation recorded on FSSP grounds for a person identified by name and birth date, with a
 * required ActivateDate, stored in UTMLimitationByFSSPSet. IsSelected is not mapped and exists
 * only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class UTMLimitationByFSSP
    {
        public long Id { get; set; }
        public long? Inspectorate_Id { get; set; }
        public virtual Inspectorate Inspectorate { get; set; }
        public DateTime ActivateDate { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }

        [NotMapped]
        public bool IsSelected { get; set; }
    }
}
