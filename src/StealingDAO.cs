/*
 * Provides data access for stolen-vehicle records: reads that eager-load the inspectorate,
 * deletions that first touch the linked registered cars, uniqueness checks, and searches that
 * compare a car's numbers and documents with stolen records. Both deletion paths call UpdateCar
 * before the record is removed, because UpdateCar reads that record to find matching car rows. The
 * CheckNumbers methods look first in registration data and only then in stolen records that have
 * not been returned, and hand back whichever object matched along with a ready message. The
 * private GetStealing helpers each build one StealingCarInfo for one compared attribute and share
 * AddNotStelingQueryParam to hide returned records. The two public search methods collect these
 * results and drop the empty ones.
 */
namespace IS.DaldeNia.DAL.Stealing
{
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.DAL.Registration;
    using IS.DaldeNia.DAL.Stealing.Infrastructure;
    using IS.DaldeNia.DAL.Stealing.Interface;
    using IS.DaldeNia.Platform.Common;
    using IS.DaldeNia.Platform.Common.Parsers;
    using IS.DaldeNia.Platform.DAL.Common;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// Works on the unit of work supplied to the base class through _unitOfWork, DbSet and GetById,
    /// and mixes tracked entity queries with raw SQL sent through ExecuteQuery and ExecuteCommand.
    /// </summary>
    public class StealingDAO : IS.DaldeNia.Platform.DAL.Common.AbstractDAO<Stealing>, IStealingDAO
    {
        public StealingDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Loads Inspectorate eagerly with every stolen record read through this view, so callers
        /// can use it without a second query.
        /// </summary>
        protected override IQueryable<Stealing> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.Inspectorate);
            }
        }

        /// <summary>
        /// UpdateCar must run first, because it loads the record by id to read its numbers; after
        /// the base delete that record no longer exists.
        /// </summary>
        public override void DeleteAndCommit(long id)
        {
            UpdateCar(id);
            base.DeleteAndCommit(id);
        }

        /// <summary>
        /// Finds registered cars whose plate, certificate, passport or unit numbers match this
        /// stolen record, then issues an update on those car rows. The SQL is built as a UNION ALL
        /// of one SELECT per filled field, and each SELECT returns at most 10 rows.
        /// </summary>
        private void UpdateCar(long stealing_id)
        {
            var stealing = GetById(stealing_id);
            var sql = "";
            var parameters = new List<object>();

            if (!string.IsNullOrEmpty(stealing.GrzNumber))
            {
                // The tripled braces produce a literal placeholder such as {0}. Its index is taken
                // from parameters.Count before the value is added, so the placeholder always
                // points to its own value. For example, with a plate and a work number set, the
                // text holds {0} and {1} and the parameters are [plate, work number].
                sql += string.Format("SELECT TOP 10 * FROM vwCar WHERE IssuedGrz = {{{0}}}", parameters.Count);
                parameters.Add(stealing.GrzNumber);
            }
            if (!string.IsNullOrEmpty(stealing.SvrSerie))
            {
                // A branch needs both the series and the number, but the single parameter it
                // passes is the combined SvrSerieNumber value.
                if (stealing.SvrNumber != null)
                {
                    // The same index appears twice, so one parameter is matched against both the
                    // issued and the discarded certificate columns.
                    sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE IssuedSvr = {{{0}}} OR DiscardSvr = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE IssuedSvr = {{{0}}} OR DiscardSvr = {{{0}}}", parameters.Count);
                    parameters.Add(stealing.SvrSerieNumber);
                }
            }
            if (!string.IsNullOrEmpty(stealing.PsmSerie))
            {
                if (stealing.PsmNumber != null)
                {
                    // The passport branch compares the combined PsmSerieNumber value with the
                    // CurrentPsm column.
                    sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE CurrentPsm = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE CurrentPsm = {{{0}}}", parameters.Count);
                    parameters.Add(stealing.PsmSerieNumber);
                }
            }
            // The literal ОТСУТСТВУЕТ is treated like an empty value, so the unit-number fields
            // are never searched for it.
            if (!string.IsNullOrEmpty(stealing.WorkNumber) && (stealing.WorkNumber != "ОТСУТСТВУЕТ"))
            {
                sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE WorkNumber = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE WorkNumber = {{{0}}}", parameters.Count);
                parameters.Add(stealing.WorkNumber);
            }
            if (!string.IsNullOrEmpty(stealing.EngineNumber) && (stealing.EngineNumber != "ОТСУТСТВУЕТ"))
            {
                sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE EngineNumber = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE EngineNumber = {{{0}}}", parameters.Count);
                parameters.Add(stealing.EngineNumber);
            }
            if (!string.IsNullOrEmpty(stealing.TransmissionNumber) && (stealing.TransmissionNumber != "ОТСУТСТВУЕТ"))
            {
                sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE TransmissionNumber = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE TransmissionNumber = {{{0}}}", parameters.Count);
                parameters.Add(stealing.TransmissionNumber);
            }
            if (!string.IsNullOrEmpty(stealing.MainAxleNumber) && (stealing.MainAxleNumber != "ОТСУТСТВУЕТ"))
            {
                sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE MainAxleNumber = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE MainAxleNumber = {{{0}}}", parameters.Count);
                parameters.Add(stealing.MainAxleNumber);
            }
            if (!string.IsNullOrEmpty(stealing.OtherAxleNumber) && (stealing.OtherAxleNumber != "ОТСУТСТВУЕТ"))
            {
                sql += !string.IsNullOrEmpty(sql) ? string.Format(" UNION ALL SELECT TOP 10 * FROM vwCar WHERE OtherAxleNumbers = {{{0}}}", parameters.Count) : string.Format("SELECT TOP 10 * FROM vwCar WHERE OtherAxleNumbers = {{{0}}}", parameters.Count);
                parameters.Add(stealing.OtherAxleNumber);
            }

            // If no field was filled, no query or update runs at all.
            if (!string.IsNullOrEmpty(sql))
            {
                // The ORDER BY is appended after the last branch, so it sorts the whole union,
                // with newer registrations first.
                sql += " ORDER BY RegistrationDate DESC";
                // A car can match more than one branch, so rows are grouped by Car_Id and only the
                // first row of each group is kept.
                var data = _unitOfWork.ExecuteQuery<CarView>(sql, parameters.ToArray()).GroupBy(x => x.Car_Id).Select(x => x.First()).ToList();
                var idList = new List<string>();
                foreach (var item in data)
                {
                    // Rows without a Car_Id are skipped, so they never reach the IN list.
                    if (item.Car_Id != null)
                    {
                        idList.Add(item.Car_Id.Value.ToString());
                    }
                }
                if (idList.Count > 0)
                {
                    // The id list is turned into a bracketed text list such as (5,9) for the IN
                    // clause.
                    var idListStr = idList.TransformListToString("(", ")");
                    // Each column is set to itself, so no stored value changes, but the database
                    // still runs an update on every listed car row.
                    _unitOfWork.ExecuteCommand(String.Concat("UPDATE CarSet SET Number = Number WHERE Id IN ", idListStr));
                }
            }
        }

        /// <summary>
        /// Calls UpdateCar for each id before the raw DELETE, while the records can still be read.
        /// The DELETE bypasses entity tracking.
        /// </summary>
        public void Delete(List<long> ids)
        {
            var idList = new List<string>();
            foreach (var id in ids)
            {
                UpdateCar(id);
                idList.Add(id.ToString());
            }
            // An empty id list sends no DELETE, but SaveChanges still runs.
            if (idList.Count > 0)
            {
                var idListStr = idList.TransformListToString("(", ")");
                _unitOfWork.ExecuteCommand(String.Concat("DELETE FROM StealingSet WHERE Id IN ", idListStr));
            }
            _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Checks both DbSet.Local, which holds tracked entities including ones not yet saved, and
        /// the database, so a plate added earlier in the same unit of work also counts as taken.
        /// Blank input always returns false, although both lookups still run.
        /// </summary>
        public bool IsNewCar(string grz)
        {
            var localStealingCar = DbSet.Local.FirstOrDefault(x => x.GrzNumber == grz);
            var dbstealingCar = DbSet.FirstOrDefault(x => x.GrzNumber == grz);

            if (localStealingCar != null || dbstealingCar != null || string.IsNullOrWhiteSpace(grz))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule as IsNewCar, applied to the engine number.
        /// </summary>
        public bool IsNewCarEngineNumber(string engineNumber)
        {
            var localStealingCar = DbSet.Local.FirstOrDefault(x => x.EngineNumber == engineNumber);
            var dbstealingCar = DbSet.FirstOrDefault(x => x.EngineNumber == engineNumber);

            if (localStealingCar != null || dbstealingCar != null || string.IsNullOrWhiteSpace(engineNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule as IsNewCar, applied to the work number.
        /// </summary>
        public bool IsNewCarWorkNumber(string workNumber)
        {
            var localStealingCar = DbSet.Local.FirstOrDefault(x => x.WorkNumber == workNumber);
            var dbstealingCar = DbSet.FirstOrDefault(x => x.WorkNumber == workNumber);

            if (localStealingCar != null || dbstealingCar != null || string.IsNullOrWhiteSpace(workNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes all ten filters as positional parameters to the table function fnGetStealingCar.
        /// selectTop is an int placed directly into TOP(...), and the default is 1000000.
        /// </summary>
        public List<Stealing> GetStealingCars(string mark, string grz, string VIN, string engineNumber, string workNumber, string transmissionNumber, string mainAxleNumber, string personName, string psm, string svr, int selectTop = 1000000)
        {
            // Leading spaces and zeros are removed from the passport value, so " 000123" becomes
            // "123" before it is sent to the function.
            psm = psm.TrimStart(' ', '0');

            var stealingCars = _unitOfWork.ExecuteQuery<Stealing>("SELECT TOP(" + selectTop + ") * FROM " +
                "fnGetStealingCar({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                mark, grz, VIN, engineNumber, workNumber, transmissionNumber, mainAxleNumber, personName, psm, svr).ToList();

            return stealingCars;
        }

        /// <summary>
        /// Checks whether the value of one unit-number property of the stolen record already
        /// appears on a registered car or on another active stolen record. It returns either a
        /// CarView or a Stealing, so callers have to test the runtime type, and message holds the
        /// matching text.
        /// </summary>
        public object CheckNumbers(Stealing stealing, string propertyName, out string message)
        {
            // Reads the property by name through reflection, so propertyName must be a property of
            // Stealing.
            var obj = stealing.GetType().GetProperty(propertyName).GetValue(stealing, null);

            // A null or blank value returns null with a null message before the name is checked,
            // so an unsupported name throws only when its value is filled.
            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
            {
                // vwCarActual is queried with TOP(1), so only one car id is used even when several
                // cars match.
                var query = "SELECT TOP(1) Car_Id FROM vwCarActual WHERE ";

                if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.WorkNumber))
                {
                    query += "WorkNumber = {0}";
                    var carId = _unitOfWork.ExecuteQuery<long?>(query, stealing.WorkNumber).FirstOrDefault();
                    if (carId != null)
                    {
                        // The car view is loaded through a new CarViewDAO on a separate
                        // UnitOfWork, not on this DAO's own context.
                        var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(carId.Value);
                        message = GetCheckNumberMessage(carView, "заводским номером");
                        return carView;
                    }
                    else
                    {
                        // A stolen record is searched only when no car matched. It must still be
                        // unreturned (DateReturn null) and must not be the record being checked
                        // (Id differs), so a record never matches itself.
                        var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.WorkNumber == stealing.WorkNumber && x.DateReturn == null && x.Id != stealing.Id);
                        if (stealingView != null)
                        {
                            message = GetCheckNumberStealingMessage(stealingView, "заводским номером");
                            return stealingView;
                        }
                    }

                }

                else if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.TransmissionNumber))
                {
                    query += "TransmissionNumber = {0}";
                    var carId = _unitOfWork.ExecuteQuery<long?>(query, stealing.TransmissionNumber).FirstOrDefault();
                    if (carId != null)
                    {
                        var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(carId.Value);
                        message = GetCheckNumberMessage(carView, "номером КПП");
                        return carView;
                    }
                    else
                    {
                        var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.TransmissionNumber == stealing.TransmissionNumber && x.DateReturn == null && x.Id != stealing.Id);
                        if (stealingView != null)
                        {
                            message = GetCheckNumberStealingMessage(stealingView, "номером КПП");
                            return stealingView;
                        }
                    }
                }
                else if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.EngineNumber))
                {
                    query += "EngineNumber = {0}";
                    var carId = _unitOfWork.ExecuteQuery<long?>(query, stealing.EngineNumber).FirstOrDefault();
                    if (carId != null)
                    {
                        var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(carId.Value);
                        message = GetCheckNumberMessage(carView, "номером двигателя");
                        return carView;
                    }
                    else
                    {
                        var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.EngineNumber == stealing.EngineNumber && x.DateReturn == null && x.Id != stealing.Id);
                        if (stealingView != null)
                        {
                            message = GetCheckNumberStealingMessage(stealingView, "номером двигателя");
                            return stealingView;
                        }
                    }
                }
                else if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.MainAxleNumber))
                {
                    query += "MainAxleNumber = {0}";
                    var carId = _unitOfWork.ExecuteQuery<long?>(query, stealing.MainAxleNumber).FirstOrDefault();
                    if (carId != null)
                    {
                        var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(carId.Value);
                        message = GetCheckNumberMessage(carView, "номером основного моста");
                        return carView;
                    }
                    else
                    {
                        var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.MainAxleNumber == stealing.MainAxleNumber && x.DateReturn == null && x.Id != stealing.Id);
                        if (stealingView != null)
                        {
                            message = GetCheckNumberStealingMessage(stealingView, "номером основного моста");
                            return stealingView;
                        }
                    }
                }
                else
                {
                    // Only WorkNumber, TransmissionNumber, EngineNumber and MainAxleNumber are
                    // supported here.
                    throw new NotSupportedException(string.Format("Неизвестное наименование поля номерного агрегата: {0}", propertyName));
                }
            }
            // Reached when the value is blank or when neither lookup found a match.
            message = null;
            return null;
        }

        /// <summary>
        /// Works like CheckNumbers for the VIN and for the passport and certificate documents, but
        /// checks the Car entity directly. A car counts only when it has no
        /// CarDeregistrationOperation entries.
        /// </summary>
        public object CheckNumbersPsmSvr(Stealing stealing, string propertyName, out string message)
        {

            if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.VIN))
            {
                if (stealing.VIN != null)
                {
                    // The VIN branch only requires the VIN to be non-null, so an empty string is
                    // still searched.
                    var car = _unitOfWork.DbSet<Car>().FirstOrDefault(x => x.VIN == stealing.VIN && !x.CarDeregistrationOperation.Any());
                    if (car != null)
                    {
                        var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(car.Id);
                        message = GetCheckNumberMessage(carView, "VIN");
                        return carView;
                    }
                    else
                    {
                        var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.VIN == stealing.VIN && x.DateReturn == null && x.Id != stealing.Id);
                        if (stealingView != null)
                        {
                            message = GetCheckNumberStealingMessage(stealingView, "VIN");
                            return stealingView;
                        }
                    }
                }
            }
            else if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.PsmSerie) || propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.PsmNumber))
            {
                // Either the series name or the number name starts this branch, and the search
                // runs only when both values are present.
                if (stealing.PsmSerie != null)
                {
                    if (stealing.PsmNumber != null)
                    {
                        // The stolen passport is compared with the car's DiscardPsmSerie and
                        // DiscardPsmNumber fields.
                        var car = _unitOfWork.DbSet<Car>().FirstOrDefault(x => x.DiscardPsmSerie == stealing.PsmSerie && x.DiscardPsmNumber == stealing.PsmNumber && !x.CarDeregistrationOperation.Any());
                        if (car != null)
                        {
                            var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(car.Id);
                            message = GetCheckNumberMessage(carView, "паспортом самоходной машины");
                            return carView;
                        }
                        else
                        {
                            var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.PsmSerie == stealing.PsmSerie && x.PsmNumber == stealing.PsmNumber && x.DateReturn == null && x.Id != stealing.Id);
                            if (stealingView != null)
                            {
                                message = GetCheckNumberStealingMessage(stealingView, "паспортом самоходной машины");
                                return stealingView;
                            }
                        }
                    }
                }
            }
            else if (propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.SvrSerie) || propertyName == ReflectionHelper.GetPropertyName((Stealing x) => x.SvrNumber))
            {
                if (stealing.SvrSerie != null)
                {
                    if (stealing.SvrNumber != null)
                    {
                        // The certificate is compared with the car's DiscardSvrSerie and
                        // DiscardSvrNumber fields in the same way.
                        var car = _unitOfWork.DbSet<Car>().FirstOrDefault(x => x.DiscardSvrSerie == stealing.SvrSerie && x.DiscardSvrNumber == stealing.SvrNumber && !x.CarDeregistrationOperation.Any());
                        if (car != null)
                        {
                            var carView = new CarViewDAO(new UnitOfWork(false)).GetByCarId(car.Id);
                            message = GetCheckNumberMessage(carView, " свидетельством о регистрации");
                            return carView;
                        }
                        else
                        {
                            var stealingView = _unitOfWork.DbSet<Stealing>().FirstOrDefault(x => x.SvrSerie == stealing.SvrSerie && x.SvrNumber == stealing.SvrNumber && x.DateReturn == null && x.Id != stealing.Id);
                            if (stealingView != null)
                            {
                                message = GetCheckNumberStealingMessage(stealingView, " свидетельством о регистрации");
                                return stealingView;
                            }
                        }
                    }
                }
            }
            else
            {
                // Unlike CheckNumbers, an unknown name throws here whatever the record's values
                // are.
                throw new NotSupportedException(string.Format("Неизвестное наименование поля машины для проверки: {0}", propertyName));
            }

            message = null;
            return null;
        }

        /// <summary>
        /// Builds a three-line message from the matched car, with the aggregate label in the first
        /// line and the owner, plate and mark after it.
        /// </summary>
        public static string GetCheckNumberMessage(CarView viewItem, string aggregate)
        {
            return string.Format("В базе регистрации обнаружена машина с совпадающим {0}." + Environment.NewLine + "Владелец {1}" + Environment.NewLine + "г/н {2}, марка {3}.",
                aggregate,
                viewItem.PersonName,
                viewItem.IssuedGrz,
                viewItem.Mark);
        }

        /// <summary>
        /// Same three-line layout as GetCheckNumberMessage, filled from the stolen record's owner,
        /// plate and mark.
        /// </summary>
        public static string GetCheckNumberStealingMessage(Stealing item, string aggregate)
        {
            return string.Format("В угоне обнаружена машина с совпадающим {0}." + Environment.NewLine + "Владелец {1}" + Environment.NewLine + "г/н {2}, марка {3}.",
                aggregate,
                item.OwnerName,
                item.GrzNumber,
                item.Mark);
        }

        /// <summary>
        /// удалить дубликаты машин
        /// </summary>
        public void DeleteDublicateStealing()
        {
            // The stored procedure is scoped to the current user's inspectorate id.
            _unitOfWork.ExecuteCommand("EXEC spDeleteDublStealing {0}", Current.Inspectorate.Id);
        }

        /// <summary>
        /// Returns an info object in every case. Its list is empty when
        /// StringParser.IsAggregateNumber rejects the input, and the database is not queried then.
        /// </summary>
        private StealingCarInfo GetStealingEngineNumber(string engineNumber, bool findWithReturn = false)
        {
            List<Stealing> engineNumberCars = new List<Stealing>();
            if (StringParser.IsAggregateNumber(engineNumber))
            {
                // Comparison is case-insensitive, because both sides are upper-cased.
                var engineNumberCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.EngineNumber.ToUpper() == engineNumber.ToUpper());
                engineNumberCars = AddNotStelingQueryParam(engineNumberCarsQuery, findWithReturn).ToList();
            }

            var result = new StealingCarInfo()
            {
                Type = "НОМЕР ДВИГАТЕЛЯ",
                StealingList = engineNumberCars
            };
            if (engineNumberCars.Count > 0)
            {
                // Number takes the stored spelling from the first match, which can differ in case
                // from the input.
                result.Number = engineNumberCars.FirstOrDefault().EngineNumber;
            }

            return result;
        }

        /// <summary>
        /// Matches the plate in two layouts, with and without spaces. The number is padded to four
        /// digits: for number 123, series "AB" and code 45, grz1 is "0123 AB 45" and grz2 is
        /// "0123AB45".
        /// </summary>
        private StealingCarInfo GetStealingGrzNumber(int? grzNumber, string grzSerie, int? grzCode, bool findWithReturn = false)
        {
            List<Stealing> grzNumberCars = new List<Stealing>();
            // A null number becomes an empty part and a null code turns into an empty string, so a
            // missing part only shortens the text.
            var grz1 = (grzNumber.HasValue ? grzNumber.Value.ToString().PadLeft(4, '0') : null) + " " + grzSerie + " " + grzCode.ToString();
            var grz2 = (grzNumber.HasValue ? grzNumber.Value.ToString().PadLeft(4, '0') : null) + grzSerie + grzCode.ToString();

            // Only the numeric part is validated; the series and the code are not checked here.
            if (StringParser.IsAggregateNumber(grzNumber.ToString()))
            {

                var grzNumberCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.GrzNumber.ToUpper() == grz1.ToUpper() || e.GrzNumber.ToUpper() == grz2);
                grzNumberCars = AddNotStelingQueryParam(grzNumberCarsQuery, findWithReturn).ToList();
            }

            // MatchByDocuments is set for plate, passport and certificate matches, but not for
            // unit numbers.
            var result = new StealingCarInfo()
            {
                Type = "ГРЗ",
                StealingList = grzNumberCars,
                MatchByDocuments = true
            };
            if (grzNumberCars.Count > 0)
            {
                result.Number = grzNumberCars.FirstOrDefault().GrzNumber;
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetStealingEngineNumber, applied to the main axle number.
        /// </summary>
        private StealingCarInfo GetStealingMainAxleNumber(string mainAxleNumber, bool findWithReturn = false)
        {
            List<Stealing> mainAxleNumberCars = new List<Stealing>();
            if (StringParser.IsAggregateNumber(mainAxleNumber))
            {
                var mainAxleNumberCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.MainAxleNumber.ToUpper() == mainAxleNumber.ToUpper());
                mainAxleNumberCars = AddNotStelingQueryParam(mainAxleNumberCarsQuery, findWithReturn).ToList();
            }

            var result = new StealingCarInfo()
            {
                Type = "НОМЕР ОСН.МОСТА",
                StealingList = mainAxleNumberCars
            };
            if (mainAxleNumberCars.Count > 0)
            {
                result.Number = mainAxleNumberCars.FirstOrDefault().MainAxleNumber;
            }

            return result;
        }

        /// <summary>
        /// Same pattern, matching the whole other-axles text as one value.
        /// </summary>
        private StealingCarInfo GetStealingOtherAxleNumber(string otherAxleNumbers, bool findWithReturn = false)
        {
            List<Stealing> otherAxleNumbersCars = new List<Stealing>();
            if (StringParser.IsAggregateNumber(otherAxleNumbers))
            {
                var otherAxleNumbersCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.OtherAxleNumber.ToUpper() == otherAxleNumbers.ToUpper());
                otherAxleNumbersCars = AddNotStelingQueryParam(otherAxleNumbersCarsQuery, findWithReturn).ToList();
            }

            var result = new StealingCarInfo()
            {
                Type = "НОМЕРА ДОП.МОСТОВ",
                StealingList = otherAxleNumbersCars
            };
            if (otherAxleNumbersCars.Count > 0)
            {
                result.Number = otherAxleNumbersCars.FirstOrDefault().OtherAxleNumber;
            }

            return result;
        }

        /// <summary>
        /// Same pattern, applied to the work number.
        /// </summary>
        private StealingCarInfo GetStealingWorkNumber(string workNumber, bool findWithReturn = false)
        {
            List<Stealing> workNumberCars = new List<Stealing>();
            if (StringParser.IsAggregateNumber(workNumber))
            {
                var workNumberCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.WorkNumber.ToUpper() == workNumber.ToUpper());
                workNumberCars = AddNotStelingQueryParam(workNumberCarsQuery, findWithReturn).ToList();
            }

            var result = new StealingCarInfo()
            {
                Type = "ЗАВОДСКОЙ НОМЕР",
                StealingList = workNumberCars
            };
            if (workNumberCars.Count > 0)
            {
                result.Number = workNumberCars.FirstOrDefault().WorkNumber;
            }

            return result;
        }

        /// <summary>
        /// Same pattern, applied to the transmission number.
        /// </summary>
        private StealingCarInfo GetStealingTransmission(string transmissionNumber, bool findWithReturn = false)
        {
            List<Stealing> transmissionNumberCars = new List<Stealing>();
            if (StringParser.IsAggregateNumber(transmissionNumber))
            {
                var transmissionNumberCarsQuery = _unitOfWork.DbSet<Stealing>().Where(e => e.TransmissionNumber.ToUpper() == transmissionNumber.ToUpper());
                transmissionNumberCars = AddNotStelingQueryParam(transmissionNumberCarsQuery, findWithReturn).ToList();
            }

            var result = new StealingCarInfo()
            {
                Type = "НОМЕР КПП",
                StealingList = transmissionNumberCars
            };
            if (transmissionNumberCars.Count > 0)
            {
                result.Number = transmissionNumberCars.FirstOrDefault().TransmissionNumber;
            }

            return result;
        }

        private StealingCarInfo GetStealingPsm(string psmSerie, int? psmNumber, bool findWithReturn = false)
        {
            // A missing series or number matches nothing, so a car without this PSM is not matched
            // to stolen records that also lack one.
            var psmNumberCarsQuery = DbSet.Where(x => psmSerie != null && psmNumber != null && x.PsmSerie.ToUpper() == psmSerie.ToUpper() && x.PsmNumber == psmNumber);

            // These document lookups have no IsAggregateNumber check; the null checks inside the
            // query decide the result instead.
            var psmNumberCars = AddNotStelingQueryParam(psmNumberCarsQuery, findWithReturn).ToList();

            var result = new StealingCarInfo()
            {
                Type = "ПСМ",
                StealingList = psmNumberCars,
                MatchByDocuments = true
            };
            if (psmNumberCars.Count > 0)
            {
                var psmSerieFirst = psmNumberCars.FirstOrDefault().PsmSerie;
                var psmNumberFirst = psmNumberCars.FirstOrDefault().PsmNumber;
                // The number is padded to six digits, so series "AB" with number 1234 gives "AB
                // 001234".
                result.Number = psmSerieFirst + " " + psmNumberFirst.ToString().PadLeft(6, '0');
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetStealingPsm for the registration certificate, with the same null rule and
        /// six-digit formatting.
        /// </summary>
        private StealingCarInfo GetStealingSvr(string svrSerie, int? svrNumber, bool findWithReturn = false)
        {
            var svrNumberCarsQuery = DbSet.Where(x => svrSerie != null && svrNumber != null && x.SvrSerie.ToUpper() == svrSerie.ToUpper() && x.SvrNumber == svrNumber);

            var svrNumberCars = AddNotStelingQueryParam(svrNumberCarsQuery, findWithReturn).ToList();

            var result = new StealingCarInfo()
            {
                Type = "СВР",
                StealingList = svrNumberCars,
                MatchByDocuments = true
            };
            if (svrNumberCars.Count > 0)
            {
                var svrSerieFirst = svrNumberCars.FirstOrDefault().SvrSerie;
                var svrNumberFirst = svrNumberCars.FirstOrDefault().SvrNumber;
                result.Number = svrSerieFirst + " " + svrNumberFirst.ToString().PadLeft(6, '0');
            }

            return result;
        }

        /// <summary>
        /// With findWithReturn false, records that already have a DateReturn are filtered out, so
        /// only stolen records still open remain.
        /// </summary>
        private IQueryable<Stealing> AddNotStelingQueryParam(IQueryable<Stealing> stealings, bool findWithReturn)
        {
            if (!findWithReturn)
            {
                return stealings.Where(x => x.DateReturn == null);
            }
            else
            {
                return stealings;
            }
        }

        /// <summary>
        /// Ищет машину в угоне по атрибутам операции с автомобилем
        /// </summary>
        public List<StealingCarInfo> GetStealingByCarOperation(CarOperation carOperation)
        {
            // Uses only the unit numbers and the plate, without passport or certificate, and
            // always leaves out returned records.
            var e = GetStealingEngineNumber(carOperation.EngineNumber);
            var grz = GetStealingGrzNumber(carOperation.GrzNumber, carOperation.GrzSerie, carOperation.GrzCode);
            var ma = GetStealingMainAxleNumber(carOperation.MainAxleNumber);
            var oa = GetStealingOtherAxleNumber(carOperation.OtherAxleNumbers);
            var w = GetStealingWorkNumber(carOperation.WorkNumber);
            var t = GetStealingTransmission(carOperation.TransmissionNumber);

            // Results keep this fixed order and only attributes with at least one match are
            // returned; an empty list means nothing matched.
            return new List<StealingCarInfo> { e, grz, ma, oa, w, t }.Where(x => x.StealingList.Count > 0).ToList();
        }

        /// <summary>
        /// Checks ten attributes and passes findWithReturn to every helper, so returned records can
        /// be included on request.
        /// </summary>
        public List<StealingCarInfo> GetStealingByCarView(CarView carView, bool findWithReturn = false)
        {
            var e = GetStealingEngineNumber(carView.EngineNumber, findWithReturn);
            var ma = GetStealingMainAxleNumber(carView.MainAxleNumber, findWithReturn);
            var oa = GetStealingOtherAxleNumber(carView.OtherAxleNumbers, findWithReturn);
            var w = GetStealingWorkNumber(carView.WorkNumber, findWithReturn);
            var t = GetStealingTransmission(carView.TransmissionNumber, findWithReturn);

            // Both the discarded and the current passport and certificate are searched, and each
            // adds its own entry when it matches.
            var dp = GetStealingPsm(carView.DiscardPsmSerie, carView.DiscardPsmNumber, findWithReturn);
            var p = GetStealingPsm(carView.PsmSerie, carView.PsmNumber, findWithReturn);
            var dr = GetStealingSvr(carView.DiscardSvrSerie, carView.DiscardSvrNumber, findWithReturn);
            var r = GetStealingSvr(carView.SvrSerie, carView.SvrNumber, findWithReturn);
            var grz = GetStealingGrzNumber(carView.GrzNumber, carView.GrzSerie, carView.GrzRegion, findWithReturn);

            return new List<StealingCarInfo> { e, ma, oa, w, t, dp, p, dr, r, grz }.Where(x => x.StealingList.Count > 0).ToList();
        }

        /// <summary>
        /// Stored-procedure return values are not result sets, so the batch captures the value in a
        /// variable and selects it as a single row.
        /// </summary>
        public int GetDublicatQuantity()
        {
            var query = "  declare @MyRTN int; exec @MyRTN = spGetCountDublStealing {0}; select @MyRTN ";
            // First() throws if the batch yields no row.
            return _unitOfWork.ExecuteQuery<int>(query, Current.Inspectorate.Id).ToList().First();
        }

        /// <summary>
        /// Exact plate match against every stolen record, returned ones included, because
        /// DateReturn is not filtered.
        /// </summary>
        public bool IsStealingByGrz(string grz)
        {
            // With no matching row the query yields null, and null does not equal true, so the
            // method returns false.
            var result = _unitOfWork.ExecuteQuery<bool?>("select top 1 cast(1 as bit) from StealingSet s where GrzNumber = {0}", grz).FirstOrDefault();

            if (result == true)
            {
                return true;
            }

            return false;
        }
    }
}
