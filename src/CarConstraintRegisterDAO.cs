using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Taltator = IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Stealing
{
    public class CarConstraintRegisterDAO :
        AbstractDAO<Core.Data.CarConstraintRegister>
    {
        public CarConstraintRegisterDAO(UnitOfWorkBase context)
            : base(context)
        { }

        protected override IQueryable<Core.Data.CarConstraintRegister> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.Inspectorate);
            }
        }

        /// <summary>
        /// Провекра, наложено ли ограничение на данное ТС
        /// </summary>
        /// <param name="car">ТС</param>
        /// <returns>true - Да, ограничение существует; false - нет ограничений</returns>
        public bool IsCarOnConstraint(Core.Data.CarView car, DateTime currentDate)
        {
            // An active restriction has no removal date or one after currentDate. Any single
            // identifier matching is enough; each number and each PSM or SVR pair counts only when
            // the car has it, so a missing number never matches a register row that also lacks it.
            Core.Data.CarConstraintRegister result = DbSetView.
                Where(p =>
                    (p.DateRemoval == null || p.DateRemoval > currentDate) &&
                    ((car.GrzSerieNumber != null && p.GrzNumber == car.GrzSerieNumber) ||
                    (car.PsmSerie != null && p.PsmNumber == car.PsmNumber && p.PsmSerie == car.PsmSerie) ||
                    (car.DiscardPsmSerie != null &&
                    car.DiscardPsmNumber != null &&
                    p.PsmSerie == car.DiscardPsmSerie &&
                    p.PsmNumber == car.DiscardPsmNumber) ||
                    (car.SvrSerie != null && car.SvrNumber != null && p.SvrSerie == car.SvrSerie && p.SvrNumber == car.SvrNumber) ||
                    (car.DiscardSvrSerie != null &&
                    car.DiscardSvrNumber != null &&
                    p.SvrSerie == car.DiscardSvrSerie &&
                    p.SvrNumber == car.DiscardSvrNumber) ||
                    (car.WorkNumber != null && p.WorkNumber == car.WorkNumber) ||
                    (car.EngineNumber != null && p.EngineNumber == car.EngineNumber) ||
                    (car.TransmissionNumber != null && p.TransmissionNumber == car.TransmissionNumber) ||
                    (car.MainAxleNumber != null && p.MainAxleNumber == car.MainAxleNumber))
                ).OrderByDescending(p => p.DateConstraint).FirstOrDefault();

            // The ordering by DateConstraint does not change the result here; only whether any row
            // exists matters.
            if (result == null)
                return false;

            return true;
        }

        /// <summary>
        /// Ids are joined into one raw IN list and sent as a single command. An empty list sends no
        /// delete, but SaveChanges still runs.
        /// </summary>
        public void Delete(List<long> ids)
        {
            List<string> ids_str = new List<string>();
            foreach (var item in ids)
            {
                ids_str.Add(item.ToString());
            }
            if (ids_str.Count > 0)
            {
                string transformToListStr = ids_str.TransformListToString("(", ")");
                _unitOfWork.ExecuteCommand("DELETE FROM CarConstraintRegisterSet WHERE Id IN " + transformToListStr);
            }
            _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Удаляет дублирующий реестр ограничений
        /// </summary>
        public void DeleteDublicateStealing()
        {
            // The procedure gets the current inspectorate's Id, so duplicates are removed for that
            // inspectorate only.
            _unitOfWork.ExecuteCommand("EXEC spDeleteDublConstraint {0}",
                Current.Inspectorate.Id);
        }
    }
}
