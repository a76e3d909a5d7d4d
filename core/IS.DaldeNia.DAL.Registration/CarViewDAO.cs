/*
 * Reads one vwCar row by car id with raw SQL on the given unit of work.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Registration
{
    /// <summary>
    /// Чтение представления vwCar.
    /// </summary>
    public class CarViewDAO
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        public CarViewDAO(UnitOfWorkBase context)
        {
            _unitOfWork = context;
        }

        public CarView GetByCarId(long carId)
        {
            // carId goes in as parameter {0}; the call returns null when no row matches, and the
            // first row when several share the Car_Id.
            return _unitOfWork.ExecuteQuery<CarView>("SELECT * FROM vwCar WHERE Car_Id = {0}", carId).FirstOrDefault();
        }
    }
}
