/*
 * Surname, first name, middle name and a non-nullable birth date of the person whose deprivation
 * is checked for the EPGU.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.EPGU.Arguments
{
    public class CheckDeprivationEPGUArgument
    {
        public string Surname { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public DateTime BirthDate { get; set; }
    }
}
