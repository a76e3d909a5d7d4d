/*
 * Tests for the theft-register data access: StealingDAO, StealingWebDAO and the static
 * StealingHelper, run against the database that DatabaseTest provides through unit, inspectorate,
 * Add and Insert. Each test seeds theft records through Theft and raw CarSet rows through Car. It
 * then calls one method and checks the returned records, messages, counts or the SQL captured from
 * the context log. Several tests fix how numbers are normalised: case is ignored, plates are
 * written as a zero-padded four-digit number, series and region, and document numbers are padded
 * to six digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.EPGU.Web;
using IS.DaldeNia.DAL.Stealing.Helper;
using IS.DaldeNia.DAL.Stealing.Infrastructure;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.Stealing.Tests
{
    public class StealingTests : DatabaseTest
    {
        /// <summary>
        /// Builds a theft for the base class's inspectorate with fixed documents (ПСМ ТС 1234, СВР
        /// СВ 77, stolen 2024-03-01). Later tests match cars and strings such as "ТС 001234"
        /// against these values, so changing them breaks those assertions.
        /// </summary>
        private Core.Data.Stealing Theft(string engine, string grz = null, DateTime? returned = null, string owner = "Петров")
        {
            return Add(new Core.Data.Stealing
            {
                Inspectorate_Id = inspectorate.Id, Mark = "МТЗ", CarName = "Трактор", OwnerName = owner, EngineNumber = engine, GrzNumber = grz,
                PsmSerie = "ТС", PsmNumber = 1234, SvrSerie = "СВ", SvrNumber = 77, DateStealing = new DateTime(2024, 3, 1), DateReturn = returned
            });
        }

        /// <summary>
        /// Inserts the anonymous object's properties as one CarSet row and returns its id, which is
        /// compared with the ids the DAO reports.
        /// </summary>
        private long Car(object row)
        {
            return Insert("CarSet", row);
        }

        [Fact]
        public void DeleteAndCommitRemovesTheRecordAndTouchesTheCarsThatShareItsNumbers()
        {
            var theft = Theft("Д-1", "0012 АВ 77");
            theft.WorkNumber = "W-1";
            theft.TransmissionNumber = "ОТСУТСТВУЕТ";
            unit.SaveChanges();
            // The plate string "0012 АВ 77" corresponds to GrzNumber 12, GrzSerie АВ and GrzRegion
            // 77 on the car.
            var byPlate = Car(new { GrzSerie = "АВ", GrzNumber = 12, GrzRegion = 77, RegistrationDate = new DateTime(2024, 5, 1) });
            // Cars are matched on PSM through PsmSerie/PsmNumber but on SVR through the DiscardSvr
            // columns.
            var byDocuments = Car(new { PsmSerie = "ТС", PsmNumber = 1234, DiscardSvrSerie = "СВ", DiscardSvrNumber = 77, RegistrationDate = new DateTime(2024, 4, 1) });
            var byWorkNumber = Car(new { WorkNumber = "W-1", RegistrationDate = new DateTime(2024, 3, 1) });
            // Shares only the placeholder transmission value "ОТСУТСТВУЕТ" with the theft and is
            // left out of the expected update, so that value does not count as a match.
            Car(new { EngineNumber = "Д-2", TransmissionNumber = "ОТСУТСТВУЕТ" });
            var log = new List<string>();
            // Captures every SQL statement the context sends, so the car update can be checked as
            // text.
            unit.Database.Log = log.Add;

            new StealingDAO(unit).DeleteAndCommit(theft.Id);

            Assert.Empty(unit.ExecuteQuery<long>("SELECT Id FROM StealingSet"));
            // The expected text fixes both the statement and the id list, in the order plate,
            // documents, work number.
            Assert.Contains(log, x => x.Contains(string.Format("UPDATE CarSet SET Number = Number WHERE Id IN ({0},{1},{2})", byPlate, byDocuments, byWorkNumber)));
        }

        [Fact]
        public void DeleteRemovesTheListedRecordsOnly()
        {
            var first = Theft("Д-1");
            var second = Theft("Д-2");
            var kept = Theft("Д-3");

            // Only the listed ids are deleted; kept must survive.
            new StealingDAO(unit).Delete(new List<long> { first.Id, second.Id });

            Assert.Equal(new[] { kept.Id }, unit.ExecuteQuery<long>("SELECT Id FROM StealingSet"));
        }

        [Fact]
        public void IsNewChecksStoredUnsavedAndBlankValues()
        {
            Theft("Д-1", "0012 АВ 77").WorkNumber = "W-1";
            unit.SaveChanges();
            // Added to the set without SaveChanges, so the checks below show that pending entities
            // also count as existing.
            unit.DbSet<Core.Data.Stealing>().Add(new Core.Data.Stealing { EngineNumber = "Д-2", GrzNumber = "0013 АВ 77", WorkNumber = "W-2" });
            var dao = new StealingDAO(unit);

            Assert.False(dao.IsNewCar("0012 АВ 77"));
            Assert.False(dao.IsNewCar("0013 АВ 77"));
            // Blank, empty or null input is reported as not new, just like a stored value.
            Assert.False(dao.IsNewCar(" "));
            Assert.True(dao.IsNewCar("0014 АВ 77"));
            Assert.False(dao.IsNewCarEngineNumber("Д-1"));
            Assert.False(dao.IsNewCarEngineNumber("Д-2"));
            Assert.False(dao.IsNewCarEngineNumber(""));
            Assert.True(dao.IsNewCarEngineNumber("Д-3"));
            Assert.False(dao.IsNewCarWorkNumber("W-1"));
            Assert.False(dao.IsNewCarWorkNumber("W-2"));
            Assert.False(dao.IsNewCarWorkNumber(null));
            Assert.True(dao.IsNewCarWorkNumber("W-3"));
        }

        [Fact]
        public void GetStealingCarsFiltersThroughTheSchemaFunction()
        {
            var tractor = Theft("Д-1", "0012 АВ 77", owner: "Иванов Иван");
            var other = Theft("Д-2", "0099 КК 50");
            other.PsmNumber = 5678;
            unit.SaveChanges();
            var dao = new StealingDAO(unit);

            // Null and empty filters both mean no filter, so both thefts are returned.
            Assert.Equal(2, dao.GetStealingCars(null, "", null, null, null, null, null, null, "", null).Count);
            // Matching ignores case and accepts partial values. "  001234" matches PSM number 1234
            // as a six-digit, zero-padded number, and "СВ 77" matches SVR series and number
            // together.
            Assert.Equal(tractor.Id, dao.GetStealingCars("мтз", "ав 77", null, "д-1", null, null, null, "иванов", "  001234", "СВ 77").Single().Id);
            Assert.Equal(other.Id, dao.GetStealingCars(null, null, null, null, null, null, null, null, "005678", null).Single().Id);
            // The optional eleventh argument limits the result to one row.
            Assert.Single(dao.GetStealingCars(null, null, null, null, null, null, null, null, "", null, 1));
            Assert.Empty(dao.GetStealingCars(null, null, null, "Д-3", null, null, null, null, "", null));
        }

        [Theory]
        [InlineData("WorkNumber", "заводским номером")]
        [InlineData("TransmissionNumber", "номером КПП")]
        [InlineData("EngineNumber", "номером двигателя")]
        [InlineData("MainAxleNumber", "номером основного моста")]
        public void CheckNumbersFindsARegisteredCarFirstThenAnOpenTheft(string property, string aggregate)
        {
            // Id 1000 is never saved, so it stands for a record that differs from the stored
            // theft.
            var checkedTheft = new Core.Data.Stealing { Id = 1000 };
            typeof(Core.Data.Stealing).GetProperty(property).SetValue(checkedTheft, "N-1");
            var theft = Theft("Д-0");
            typeof(Core.Data.Stealing).GetProperty(property).SetValue(theft, "N-1");
            unit.SaveChanges();
            var dao = new StealingDAO(unit);
            string message;

            // With no registered car holding the number, the stored theft with the same value is
            // returned, and the message names the aggregate.
            Assert.Same(theft, dao.CheckNumbers(checkedTheft, property, out message));
            Assert.StartsWith("В угоне обнаружена машина с совпадающим " + aggregate + ".", message);
            // Checking a record against itself finds nothing, so a theft is not reported as its
            // own match.
            Assert.Null(dao.CheckNumbers(theft, property, out message));

            var carId = Car(new { Mark = "Т-40", PersonName = "Сидоров", GrzSerie = "ВВ", GrzNumber = 5, GrzRegion = 10 });
            // Sets the column named like the Stealing property on every car row, which relies on
            // CarSet using the same column names.
            unit.ExecuteCommand("UPDATE CarSet SET " + property + " = 'N-1'");
            var car = Assert.IsType<CarView>(dao.CheckNumbers(checkedTheft, property, out message));
            Assert.Equal(carId, car.Car_Id);
            // A registered car wins over the theft. The message adds the owner and the plate;
            // GrzNumber 5 becomes "0005".
            Assert.Equal("В базе регистрации обнаружена машина с совпадающим " + aggregate + "." + Environment.NewLine + "Владелец Сидоров" + Environment.NewLine + "г/н 0005 ВВ 10, марка Т-40.", message);

            // A deregistration operation for the car makes the check skip it, and the theft is
            // found again.
            Insert("CarDeregistrationOperationSet", new { Car_Id = carId });
            Assert.Same(theft, dao.CheckNumbers(checkedTheft, property, out message));
            Assert.Null(dao.CheckNumbers(new Core.Data.Stealing { VIN = " " }, "VIN", out message));
            // VIN belongs to CheckNumbersPsmSvr. Here a blank VIN returns null, while a non-blank
            // one throws.
            Assert.Throws<NotSupportedException>(() => dao.CheckNumbers(new Core.Data.Stealing { VIN = "X" }, "VIN", out message));
        }

        [Fact]
        public void CheckNumbersPsmSvrFindsACarWithoutDeregistrationThenAnOpenTheft()
        {
            var theft = Theft("Д-0");
            theft.VIN = "VIN-1";
            unit.SaveChanges();
            var checkedTheft = new Core.Data.Stealing { Id = 1000, VIN = "VIN-1", PsmSerie = "ТС", PsmNumber = 1234, SvrSerie = "СВ", SvrNumber = 77 };
            var dao = new StealingDAO(unit);
            string message;

            // Each of the five document properties on its own is enough to find the stored theft.
            foreach (var property in new[] { "VIN", "PsmSerie", "PsmNumber", "SvrSerie", "SvrNumber" })
            {
                Assert.Same(theft, dao.CheckNumbersPsmSvr(checkedTheft, property, out message));
            }
            Assert.Null(dao.CheckNumbersPsmSvr(theft, "VIN", out message));

            // The registered car carries its documents in the Discard columns and no
            // deregistration, so it now takes priority.
            var carId = Car(new { VIN = "VIN-1", DiscardPsmSerie = "ТС", DiscardPsmNumber = 1234, DiscardSvrSerie = "СВ", DiscardSvrNumber = 77, PersonName = "Сидоров" });
            Assert.Equal(carId, Assert.IsType<CarView>(dao.CheckNumbersPsmSvr(checkedTheft, "PsmNumber", out message)).Car_Id);
            Assert.StartsWith("В базе регистрации обнаружена машина с совпадающим паспортом самоходной машины.", message);
            Assert.IsType<CarView>(dao.CheckNumbersPsmSvr(checkedTheft, "SvrSerie", out message));
            Assert.IsType<CarView>(dao.CheckNumbersPsmSvr(checkedTheft, "VIN", out message));

            Insert("CarDeregistrationOperationSet", new { Car_Id = carId });
            Assert.Same(theft, dao.CheckNumbersPsmSvr(checkedTheft, "VIN", out message));
            // Aggregate numbers such as EngineNumber are rejected by this method.
            Assert.Throws<NotSupportedException>(() => dao.CheckNumbersPsmSvr(checkedTheft, "EngineNumber", out message));
        }

        [Fact]
        public void DuplicatesOfTheInspectorateAreCountedThenDeletedKeepingOne()
        {
            var first = Theft("Д-1");
            Theft("Д-1");
            Theft("Д-1");
            var single = Theft("Д-2");
            var dao = new StealingDAO(unit);

            // Three identical Д-1 thefts in one inspectorate count as two duplicates; the single
            // Д-2 adds none.
            Assert.Equal(2, dao.GetDublicatQuantity());
            dao.DeleteDublicateStealing();

            Assert.Equal(0, dao.GetDublicatQuantity());
            // Deletion keeps the first-added copy and leaves non-duplicates alone.
            Assert.Equal(new[] { first.Id, single.Id }, unit.ExecuteQuery<long>("SELECT Id FROM StealingSet ORDER BY Id"));
        }

        [Fact]
        public void GetStealingByCarFindsOneGroupPerKindOfMatch()
        {
            var open = Theft("Д-1", "0012 АВ 77");
            var returned = Theft("Д-2", null, new DateTime(2024, 6, 1));
            var dao = new StealingDAO(unit);

            // The lowercase engine is reported in upper case, and the plate is assembled from
            // GrzNumber, GrzSerie and GrzCode. The placeholder work number yields no group.
            var byOperation = dao.GetStealingByCarOperation(new CarOperation { EngineNumber = "д-1", GrzNumber = 12, GrzSerie = "АВ", GrzCode = 77, WorkNumber = "ОТСУТСТВУЕТ" });
            // Groups come engine first, then plate. A plate match is flagged as a match by
            // documents, while the engine match is not.
            Assert.Equal(new[] { "НОМЕР ДВИГАТЕЛЯ:Д-1:False", "ГРЗ:0012 АВ 77:True" }, byOperation.Select(x => x.Type + ":" + x.Number + ":" + x.MatchByDocuments));
            Assert.Equal(open.Id, byOperation[0].StealingList.Single().Id);

            var car = new CarView { EngineNumber = "Д-2", PsmSerie = "тс", PsmNumber = 1234, DiscardSvrSerie = "СВ", DiscardSvrNumber = 77 };
            // Only the returned theft has engine Д-2, so by default there is no engine group. PSM
            // "тс" is upper-cased and padded, and SVR is read from the Discard fields.
            Assert.Equal(new[] { "ПСМ:ТС 001234", "СВР:СВ 000077" }, dao.GetStealingByCarView(car).Select(x => x.Type + ":" + x.Number));
            var withReturned = dao.GetStealingByCarView(car, true);
            // Passing true includes returned thefts, so the engine group now appears first.
            Assert.Equal(returned.Id, withReturned[0].StealingList.Single().Id);
            // Both thefts share the fixed PSM, so the PSM group holds two records.
            Assert.Equal(2, withReturned[1].StealingList.Count);
            Assert.Empty(dao.GetStealingByCarView(new CarView { EngineNumber = "Д-3" }, true));
        }

        [Fact]
        public void IsStealingByGrzComparesThePlateAsGiven()
        {
            Theft("Д-1", "0012 АВ 77", new DateTime(2024, 6, 1));
            var dao = new StealingDAO(unit);

            // A theft with a return date still counts here, but the plate must match exactly,
            // including case.
            Assert.True(dao.IsStealingByGrz("0012 АВ 77"));
            Assert.False(dao.IsStealingByGrz("0012 ав 77"));
        }

        [Fact]
        public void WebDaoPagesTheFilteredAndSortedRecords()
        {
            var first = Theft("Д-1", owner: "Яковлев");
            var second = Theft("Д-2", owner: "Андреев");
            Theft("К-3", owner: "Борисов");
            // Default filtering matches "д-" against Д-1 and Д-2 regardless of case. The empty
            // Mark value applies no filter.
            var searchBy = new Dictionary<string, SearchItem> { { "EngineNumber", new SearchItem { Value = "д-" } }, { "Mark", new SearchItem { Value = "" } } };
            var searchByType = new Dictionary<string, string>();
            var dao = new StealingWebDAO(unit);
            int count;

            // An empty sort falls back to the OwnerName default, so Андреев comes first. count is
            // the filtered total, not the page size.
            var page = dao.GetStealingCarsWithPaging(0, 1, "", "OwnerName", out count, searchBy, searchByType, null);
            Assert.Equal(2, count);
            Assert.Equal(second.Id, page.Single().Id);

            // The first argument acts as a row offset. Skipping one of the two rows sorted
            // descending leaves Андреев, who is marked selected because his id is in the list.
            page = dao.GetStealingCarsWithPaging(1, 5, "OwnerName DESC", "OwnerName", out count, searchBy, searchByType, new List<long> { second.Id });
            Assert.Equal(2, count);
            Assert.True(page.Single().IsSelected);

            // EQUALS turns the engine filter into an exact comparison, so "д-" matches nothing.
            searchByType["EngineNumber"] = TypeTableFilterConsts.EQUALS;
            page = dao.GetStealingCarsWithPaging(0, 5, null, "OwnerName", out count, searchBy, searchByType, null);
            Assert.Equal(0, count);
            searchBy["EngineNumber"].Value = "д-1";
            // The exact comparison still ignores case: "д-1" selects Д-1 from an in-memory list.
            Assert.Equal(first.Id, dao.GetFilteredAndOrderData(unit.DbSet<Core.Data.Stealing>().ToList(), searchBy, searchByType, null, "Id").Single().Id);
        }

        [Fact]
        public void CheckStealingAnswersForTheEpgu()
        {
            var theft = Theft("Д-1");
            string type, number;

            // The helper takes no unit but finds the theft seeded in this database. It reports id,
            // message, unconfirmed status, match type and number.
            var found = StealingHelper.CheckStealing(new CarView { EngineNumber = "д-1" }, out type, out number);
            Assert.Equal(new object[] { theft.Id, "Машина найдена в реестре угона", Status.НеПодтвержден, "НОМЕР ДВИГАТЕЛЯ", "Д-1" },
                new object[] { found.Id, found.Message, found.Status, type, number });
            // The trailing true switches the message to its plural form.
            Assert.Equal("Машины найдены в реестре угона", StealingHelper.CheckStealing(new CarView { EngineNumber = "Д-1" }, out type, out number, true).Message);

            Add(new Core.Data.Stealing { Inspectorate_Id = inspectorate.Id, EngineNumber = "К-9", DateStealing = new DateTime(2024, 3, 1) });
            var missing = StealingHelper.CheckStealing(new CarView { EngineNumber = "Д-2" }, out type, out number);
            // With no match, the id and both out values are null and the status is confirmed.
            Assert.Equal(new object[] { null, "Машина отсутствует в реестре угона", Status.Подтвержден, null, null },
                new object[] { missing.Id, missing.Message, missing.Status, type, number });
            Assert.Equal("Машины отсутствуют в реестре угона", StealingHelper.CheckStealing(new CarView(), out type, out number, true).Message);
        }

        [Fact]
        public void GetMessageStealingWritesAHeaderPerGroupAndTwoLinesPerRecord()
        {
            var date = new DateTime(2024, 3, 1);
            var record = new Core.Data.Stealing { CarName = "Трактор", Mark = " ", Color = "Синий", DateStealing = date, EngineNumber = "Д-1", GrzNumber = "0012 АВ 77" };
            var groups = new List<StealingCarInfo>
            {
                new StealingCarInfo { Type = "ПСМ", Number = "ТС 001234", MatchByDocuments = true, StealingList = new List<Core.Data.Stealing> { record } },
                new StealingCarInfo { Type = "НОМЕР ДВИГАТЕЛЯ", Number = "Д-1", StealingList = new List<Core.Data.Stealing>() }
            };

            // Each group writes a header whose wording depends on MatchByDocuments, even when the
            // group has no records. Each record adds two lines, where a whitespace Mark and a null
            // owner both become "НЕ ЗАПОЛНЕНО".
            Assert.Equal("В базе угона обнаружены машины совпадающие по документам (ПСМ: ТС 001234 )" + Environment.NewLine +
                "Наименование машины: Трактор; Марка машины: НЕ ЗАПОЛНЕНО; Цвет: Синий; Дата угона: " + date.ToShortDateString() + Environment.NewLine +
                "Номер двигателя: Д-1; ГРЗ: 0012 АВ 77; Владелец: НЕ ЗАПОЛНЕНО" + Environment.NewLine +
                "В базе угона обнаружены машины с совпадающим номером агрегата (НОМЕР ДВИГАТЕЛЯ Д-1 )" + Environment.NewLine,
                StealingHelper.GetMessageStealing(groups));
            // An empty group list produces an empty string.
            Assert.Equal("", StealingHelper.GetMessageStealing(new List<StealingCarInfo>()));
        }
    }
}
