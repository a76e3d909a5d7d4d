/*
 * Person row with group name, physical flag, name, birth date and INN; not a registered entity.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    public class PersonView
    {
        public string PersonGroupName { get; set; }
        public bool IsPhysical { get; set; }
        public string Name { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Inn { get; set; }
    }
}
