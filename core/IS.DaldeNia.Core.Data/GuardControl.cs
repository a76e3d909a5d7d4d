/*
 * Guard-control entry with name, INN, note, optional birth date and inspectorate key;
 * IsPhysicalPerson tells whether it is a physical person.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    public class GuardControl
    {
        public long Id { get; set; }
        public long? Inspectorate_Id { get; set; }
        public string Name { get; set; }
        public DateTime? BirthDate { get; set; }
        public string INN { get; set; }
        public bool IsPhysicalPerson { get; set; }
        public string Note { get; set; }
    }
}
