/*
 * Tests StealingSpecialDocumentDAO, its web DAO and StealingHelper against the register of stolen
 * or lost special documents, each a range of numbers within a subtype and series. The constructor
 * saves PSM, SVR and plate subtypes and two stolen ranges, PSM series ТС 4000 to 4999 and SVR
 * series СВ 100 to 199, which most tests look up by number. Other tests cover the subtype
 * look-ups, exact-range duplicate checks, cars in the register holding a listed document,
 * documents tied to an operation, and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain.EPGU.Web;
using IS.DaldeNia.DAL.Stealing.Helper;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.Stealing.Tests
{
    public class SpecialDocumentTests : DatabaseTest
    {
        private readonly Subtype psm, svr, grz;
        private readonly StealingSpecialDocument stolenPsm, stolenSvr;

        public SpecialDocumentTests()
        {
            // Each subtype's type comes from the constants that the DAO calls take. The plate
            // subtype's Code 77 is the region that the plate checks compare against.
            psm = Add(new Subtype { Name = "ПСМ", SpecialDocumentType_Id = PlatformSpecialDocumentTypeConsts.Psm });
            svr = Add(new Subtype { Name = "СВР", SpecialDocumentType_Id = PlatformSpecialDocumentTypeConsts.Svr });
            grz = Add(new Subtype { Name = "ГРЗ 77", Code = 77, SpecialDocumentType_Id = PlatformSpecialDocumentTypeConsts.Grz });
            stolenPsm = Document(psm, "ТС", 4000, 4999, "Похищен МШ");
            stolenSvr = Document(svr, "СВ", 100, 199, "Утерян");
        }

        /// <summary>
        /// Every range is stolen on the same date in the test's inspectorate; an operation Id ties
        /// it to an operation.
        /// </summary>
        private StealingSpecialDocument Document(Subtype subtype, string serie, int start, int end, string mshType, long? operation = null)
        {
            return Add(new StealingSpecialDocument
            {
                Inspectorate_Id = inspectorate.Id, Subtype = subtype, Serie = serie, StartNumber = start, EndNumber = end,
                DateStealing = new DateTime(2024, 3, 1), IsLostMshType = mshType, Operation_Id = operation
            });
        }

        [Fact]
        public void LookUpsReadSubtypesAndRegions()
        {
            Add(new Region { Name = "Москва" });
            // Three coupon subtypes of type 2, with codes 2010, 2013 and 2014.
            Add(new Subtype { Name = "Талон 2010", Code = 2010, SpecialDocumentType_Id = 2 });
            var nearest = Add(new Subtype { Name = "Талон 2013", Code = 2013, SpecialDocumentType_Id = 2 });
            Add(new Subtype { Name = "Талон 2014", Code = 2014, SpecialDocumentType_Id = 2 });
            var dao = new StealingSpecialDocumentDAO(unit);

            // Three subtypes from the constructor plus these three.
            Assert.Equal(6, dao.GetSubtypeList().Count);
            Assert.Equal("Москва", dao.GetRegionList().Single().Name);
            Assert.Same(svr, dao.GetSubtypeByName("СВР"));
            Assert.Null(dao.GetSubtypeByName("Нет"));
            Assert.Same(grz, dao.GetSubtypeById((int)grz.Id));
            // Of the coupon codes 2010, 2013 and 2014, the one returned is 2013.
            Assert.Same(nearest, dao.GetSubtypeCouponNear());
            unit.ExecuteCommand("DELETE FROM SubtypeSet WHERE SpecialDocumentType_Id = 2");
            // With every type 2 subtype deleted by SQL, a separate unit of work finds none and
            // returns null.
            Assert.Null(new StealingSpecialDocumentDAO(new DAL.Common.UnitOfWork(false)).GetSubtypeCouponNear());
        }

        [Fact]
        public void CheckSpecialDocumentFindsAnOpenRangeOfTheTypeAndSeries()
        {
            // A plate range 1 to 99 with an empty MSH type.
            var plate = Document(grz, "АВ", 1, 99, "");
            var dao = new StealingSpecialDocumentDAO(unit);

            // A number inside 4000 to 4999 yields the message with the subtype name, the number
            // padded to six digits (4521 as 004521) and the theft date.
            Assert.Equal("Документ \"ПСМ\" номер ТС 004521 обнаружен в базе хищения! Дата хищения 01.03.2024.",
                dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, "ТС", 4521));
            // 5000 lies past the end of the range, and the SVR type with series ТС matches
            // nothing.
            Assert.Null(dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, "ТС", 5000));
            Assert.Null(dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, "ТС", 4521));
            // For plates the fourth argument must equal the subtype's Code: 77 finds the range, 50
            // does not.
            Assert.StartsWith("Документ \"ГРЗ 77\" номер АВ 000012", dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Grz, "АВ", 12, 77));
            Assert.Null(dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Grz, "АВ", 12, 50));
            // Both bounds are inclusive: 99 is the plate range's end and 100 the SVR range's
            // start.
            Assert.Same(plate, dao.CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Grz, "АВ", 99, 77));
            Assert.Same(stolenSvr, dao.CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, "СВ", 100));
            // The first argument excludes that document. Excluding the range that covers 100
            // leaves nothing; excluding another document still finds it.
            Assert.Null(dao.CheckExistSpecialDocument(stolenSvr.Id, PlatformSpecialDocumentTypeConsts.Svr, "СВ", 100));
            Assert.Same(stolenSvr, dao.CheckExistSpecialDocument(plate.Id, PlatformSpecialDocumentTypeConsts.Svr, "СВ", 100));

            // A return date closes the range, so its numbers are no longer reported.
            stolenPsm.DateReturn = new DateTime(2024, 5, 1);
            unit.SaveChanges();
            Assert.Null(dao.CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, "ТС", 4521));
            Assert.Null(dao.CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, "ТС", 4521));
        }

        [Fact]
        public void IsNewStealingComparesTheExactRangeStoredOrUnsaved()
        {
            // Added to unit but never saved.
            unit.DbSet<StealingSpecialDocument>().Add(new StealingSpecialDocument { Subtype = svr, Serie = "СА", StartNumber = 1, EndNumber = 10 });
            // A DAO on its own unit of work sees only saved rows.
            var dao = new StealingSpecialDocumentDAO(new DAL.Common.UnitOfWork(true));
            var sameUnit = new StealingSpecialDocumentDAO(unit);

            // Only the exact range counts: 4000 to 4999 exists, while 4000 to 4500 inside it is
            // still new.
            Assert.False(dao.IsNewStealing(psm.Id, "ТС", 4000, 4999));
            Assert.True(dao.IsNewStealing(psm.Id, "ТС", 4000, 4500));
            // The unsaved range is new to the separate unit but not to the unit holding it, so the
            // check includes unsaved additions.
            Assert.True(dao.IsNewStealing(svr.Id, "СА", 1, 10));
            Assert.False(sameUnit.IsNewStealing(svr.Id, "СА", 1, 10));
        }

        [Fact]
        public void SubtypeInOperationListsRegisteredCarsHoldingADocumentOfTheRange()
        {
            var date = new DateTime(2023, 1, 1);
            // Cars are inserted by SQL. This car holds PSM ТС 4521 and SVR СВ 5.
            Insert("CarSet", new { Inspectorate_Id = inspectorate.Id, CarName = "Трактор", PersonName = "Иванов", PsmSerie = "ТС", PsmNumber = 4521, SvrSerie = "СВ", SvrNumber = 5, RegistrationDate = date });
            // The second car holds ТС 4522 but has a deregistration, which keeps it out of the
            // results.
            var deregistered = Insert("CarSet", new { Inspectorate_Id = inspectorate.Id, PsmSerie = "ТС", PsmNumber = 4522, RegistrationDate = date });
            Insert("CarDeregistrationOperationSet", new { Car_Id = deregistered });
            var dao = new StealingSpecialDocumentDAO(unit);

            // Only the registered car is listed. CurrentPSM joins the series with the number
            // padded to six digits.
            var info = dao.GetStealingInRegisterInfo(inspectorate.Id, "ТС", 4000, 4999, "ПСМ").Single();
            Assert.Equal(new object[] { "Трактор", "Иванов", date, "ПСМ", "ТС 004521", "СВ", 5 },
                new object[] { info.CarName, info.PersonName, info.RegistrationDate, info.Type, info.CurrentPSM, info.SvrSerie, info.SVRNumber });
            // A null inspectorate searches all inspectorates.
            Assert.True(dao.IsSubtypeInOperation(null, "ТС", 4000, 4999, "ПСМ"));
            // SVR 5 sits at the range's end, which counts.
            Assert.True(dao.IsSubtypeInOperation(inspectorate.Id, "СВ", 1, 5, "СВР"));
            // From 4522 on, the only holder is the deregistered car.
            Assert.False(dao.IsSubtypeInOperation(inspectorate.Id, "ТС", 4522, 4999, "ПСМ"));
            Assert.False(dao.IsSubtypeInOperation(inspectorate.Id + 1, "ТС", 4000, 4999, "ПСМ"));
            // A null type name matches nothing.
            Assert.False(dao.IsSubtypeInOperation(inspectorate.Id, "ТС", 4000, 4999, null));
            // All nulls except the type give an empty list.
            Assert.Empty(dao.GetStealingInRegisterInfo(null, null, null, null, "СВР"));
        }

        [Fact]
        public void GetStealingByCarViewChecksDiscardedAndCurrentDocumentsAndThePlate()
        {
            var plate = Document(grz, "АВ", 1, 99, "");
            // The discarded PSM 4000 at the start of the stolen range, the current SVR 150 and the
            // plate АВ 12 in region 77 each hit one range.
            var car = new CarView { DiscardPsmSerie = "ТС", DiscardPsmNumber = 4000, SvrSerie = "СВ", SvrNumber = 150, GrzSerie = "АВ", GrzNumber = 12, GrzRegion = 77 };
            var dao = new StealingSpecialDocumentDAO(unit);

            // The documents come back as PSM, SVR and plate.
            Assert.Equal(new[] { stolenPsm.Id, stolenSvr.Id, plate.Id }, dao.GetStealingSDByCarView(car).Select(x => x.Id));
            Assert.Equal(3, dao.GetStealingByCarView(car).Count);
            // GetStealingByCarView gives one message per hit, in the same order.
            Assert.StartsWith("Документ \"СВР\" номер СВ 000150", dao.GetStealingByCarView(car)[1]);
            // A PSM past the range and a plate in region 78 hit nothing.
            Assert.Empty(dao.GetStealingByCarView(new CarView { PsmSerie = "ТС", PsmNumber = 5000, GrzSerie = "АВ", GrzNumber = 12, GrzRegion = 78 }));
        }

        [Fact]
        public void OperationDocumentsAreReadClearedAndDeleted()
        {
            // Two documents tied to operation 42, added after the two from the constructor.
            var first = Document(psm, "ТА", 1, 5, "", 42);
            var second = Document(svr, "СА", 1, 5, "", 42);
            // A DAO on a separate unit reads what unit saved.
            var dao = new StealingSpecialDocumentDAO(new DAL.Common.UnitOfWork(false));

            var production = dao.GetProductionForOperation(42);
            Assert.Equal(new[] { first.Id, second.Id }, production.Select(x => x.Id));
            // The subtype is loaded with the documents.
            Assert.Equal("ПСМ", production[0].Subtype.Name);

            // ClearOperation unlinks the documents from the operation but keeps them, so all four
            // rows remain.
            dao.ClearOperation(production);
            Assert.Empty(dao.GetProductionForOperation(42));
            Assert.Equal(4, unit.ExecuteQuery<long>("SELECT Id FROM StealingSpecialDocumentSet").Count());

            // The entities are loaded through dao, whose unit performs the delete. Only the two
            // named rows go.
            dao.DeleteAndCommit(new List<StealingSpecialDocument> { dao.GetById(first.Id), dao.GetById(stolenSvr.Id) });
            Assert.Equal(new[] { stolenPsm.Id, second.Id }, unit.ExecuteQuery<long>("SELECT Id FROM StealingSpecialDocumentSet ORDER BY Id"));
        }

        [Fact]
        public void WebDaoPagesTheDocumentsFoundByTheMshText()
        {
            // A third document whose MSH text contains "МШ", as stolenPsm's does; stolenSvr's does
            // not.
            var lost = Document(psm, "ТА", 1, 5, "Утерян МШ");
            var dao = new StealingSpecialDocumentWebDAO(unit);
            // Matches series containing "т" in any case: ТС and ТА, not СВ.
            var searchBy = new Dictionary<string, SearchItem> { { "Serie", new SearchItem { Value = "т" } } };
            int count;

            // Both filters, the MSH text matched regardless of case, leave stolenPsm and lost.
            // Sorted by series descending, ТС comes first and one row is taken.
            var page = dao.GetGibddDeprivationWithPaging(0, 1, "Serie DESC", "Id", "мш", out count, searchBy, null, null);
            Assert.Equal(2, count);
            Assert.Equal(stolenPsm.Id, page.Single().Id);

            // An empty MSH text adds no condition. With no sort given, the fallback Serie DESC
            // applies, and skipping one row gives lost, which is in the selected list.
            page = dao.GetGibddDeprivationWithPaging(1, 1, null, "Serie DESC", "", out count, searchBy, null, new List<long> { lost.Id });
            Assert.Equal(2, count);
            Assert.True(page.Single().IsSelected);
            Assert.Equal("ПСМ", page.Single().Subtype.Name);

            // GetPaging wraps any SELECT. Over all three rows sorted ТС, ТА, СВ, skipping one and
            // taking two gives lost and stolenSvr.
            var paged = unit.ExecuteQuery<StealingSpecialDocument>(StealingSpecialDocumentWebDAO.GetPaging("SELECT * FROM StealingSpecialDocumentSet", 1, 2, "Serie DESC"));
            Assert.Equal(new[] { lost.Id, stolenSvr.Id }, paged.Select(x => x.Id));
        }

        [Fact]
        public void CheckStealingPsmAndSvrAnswerForTheEpgu()
        {
            // 4500 lies in the stolen range, 5500 outside it.
            var stolen = new CarView { PsmSerie = "ТС", PsmNumber = 4500 };
            var clean = new CarView { PsmSerie = "ТС", PsmNumber = 5500 };

            // A hit gives the range's Id, a message and НеПодтвержден.
            var found = StealingHelper.CheckStealingPSM(stolen);
            Assert.Equal(new object[] { stolenPsm.Id, "ПСМ найден в реестре похищенной спецпродукции", Status.НеПодтвержден }, new object[] { found.Id, found.Message, found.Status });
            found = StealingHelper.CheckStealingSVR(stolen);
            Assert.Equal(new object[] { stolenPsm.Id, "СВР найден в реестре похищенной спецпродукции", Status.НеПодтвержден }, new object[] { found.Id, found.Message, found.Status });

            // A miss gives a null Id and Подтвержден.
            var missing = StealingHelper.CheckStealingPSM(clean);
            Assert.Equal(new object[] { null, "ПСМ отсутствует в реестре похищенной спецпродукции", Status.Подтвержден }, new object[] { missing.Id, missing.Message, missing.Status });
            // Passing true as the second argument changes only the wording of the message.
            Assert.Equal("ПСМ машин отсутствует в реестре похищенной спецпродукции", StealingHelper.CheckStealingPSM(clean, true).Message);
            Assert.Equal("СВР отсутствует в реестре похищенной спецпродукции", StealingHelper.CheckStealingSVR(clean).Message);
            Assert.Equal("СВР машин отсутствует в реестре похищенной спецпродукции", StealingHelper.CheckStealingSVR(clean, true).Message);
        }
    }
}
