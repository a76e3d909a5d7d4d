/*
 * Holds one flat row about a car in the register: plate series and number, car and person names,
 * registration date, type, current PSM and SVR series and number.
 */
using System;

namespace IS.DaldeNia.DAL.Stealing.Infrastructure
{
    public class StealingInRegisterInfo
    {
        public string GrzSerie { get; set; }
        public int? GrzNumber { get; set; }
        public string CarName { get; set; }
        public string PersonName { get; set; }
        public DateTime RegistrationDate { get; set; }
        public string Type { get; set; }
        public string CurrentPSM { get; set; }
        public string SvrSerie { get; set; }
        public int? SVRNumber { get; set; }
    }
}
