/*
 * Contract for finding theft register matches for a car, grouped into StealingCarInfo entries.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Stealing.Infrastructure;

namespace IS.DaldeNia.DAL.Stealing.Interface
{
    public interface IStealingDAO
    {
        List<StealingCarInfo> GetStealingByCarView(CarView carView, bool findWithReturn);
    }
}
