/*
 * Physical person entity in PhysicalPersonSet: name parts and an optional birth date.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    public class PhysicalPerson
    {
        public long Id { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }
    }
}
