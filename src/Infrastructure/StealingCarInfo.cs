using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.Stealing.Infrastructure
{
    /// <summary>
    /// One group of stolen-register matches for a car, found by a single value.
    /// </summary>
    public class StealingCarInfo
    {
        public string Type { get; set; }
        /// <summary>
        /// The value that matched, shown in messages beside Type.
        /// </summary>
        public string Number { get; set; }
        public List<Core.Data.Stealing> StealingList { get; set; }
        /// <summary>
        /// Для понимания: по документам или по номерам агрегатов
        /// </summary>
        public bool MatchByDocuments { get; set; }
    }
}
