/*
 * Name parts and optional birth date of an examinee; not a registered entity.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    public class Examinee
    {
        public string FirstName { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
    }
}
