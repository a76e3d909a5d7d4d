/*
 * Deprivation record from GIBDD materials for a person identified by name and birth date, stored
 * in GibddDeprivationSet. Inspectorate and Inspector are found through their _Id keys and load
 * lazily only when the UnitOfWork enables lazy loading. Articles join by GibddDeprivation_Id.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class GibddDeprivation
    {
        public long Id { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }
        public long? Inspectorate_Id { get; set; }
        public virtual Inspectorate Inspectorate { get; set; }
        public long? Inspector_Id { get; set; }
        public virtual Inspector Inspector { get; set; }
        public virtual ICollection<GibddDeprivationArticle> GibddDeprivationArticle { get; set; }
    }
}
