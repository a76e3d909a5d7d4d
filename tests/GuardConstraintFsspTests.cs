/*
 * Tests the DAOs over four registers: guard control entries matched against persons and companies,
 * their views, car constraints with their active period, duplicates and paging, and limitations
 * built from FSSP replies with their paged search. Each test saves its rows through the shared
 * unit on a new database from DatabaseTest, then checks what the DAOs find, count, page or delete.
 * One helper builds constraints whose numbers are fixed except the engine number. Another builds
 * FSSP requests with one reply per given person and one item left unanswered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using Xunit;

namespace IS.DaldeNia.DAL.Stealing.Tests
{
    public class GuardConstraintFsspTests : DatabaseTest
    {
        private static readonly DateTime birth = new DateTime(1975, 2, 3);

        [Fact]
        public void GuardControlFindsPersonsAndCompanies()
        {
            // Three entries: a natural person with a birth date, a company with an INN, and one
            // with only a name.
            Add(new GuardControl { Name = "Сидоров Сергей", BirthDate = birth, IsPhysicalPerson = true, Note = "ФЛ" });
            Add(new GuardControl { Name = "ооо \"Ромашка-1\"", INN = "7701", Note = "ЮЛ" });
            Add(new GuardControl { Name = "ИП (Васильев)", Note = "ИП" });
            var dao = new GuardControlDTOFakeDAO(unit);

            // A natural person matches by name and exact birth date; one day later does not.
            Assert.True(dao.CheckPerson(new PersonView { PersonGroupName = "ФЛ", Name = "Сидоров Сергей", BirthDate = birth }));
            Assert.False(dao.CheckPerson(new PersonView { PersonGroupName = "ФЛ", Name = "Сидоров Сергей", BirthDate = birth.AddDays(1) }));
            // For a company with the same INN, the name match ignores case, the kind of quotes and
            // a hyphen against a space. The INN 7702 case fails.
            Assert.True(dao.CheckPerson(new PersonView { PersonGroupName = "ЮЛ", Name = "ООО 'Ромашка 1'", Inn = "7701" }));
            Assert.False(dao.CheckPerson(new PersonView { PersonGroupName = "ЮЛ", Name = "ООО Ромашка-1", Inn = "7702" }));
            // The entry stored without an INN matches with or without an INN given, ignoring case
            // and the parentheses.
            Assert.True(dao.CheckPerson(new PersonView { PersonGroupName = "ИП", Name = "ип васильев", Inn = "5001" }));
            Assert.True(dao.CheckPerson(new PersonView { PersonGroupName = "ИП", Name = "ИП Васильев" }));

            // GetNote returns the notes of the matching entries as a list.
            Assert.Equal(new[] { "ФЛ" }, dao.GetNote(new PersonView { IsPhysical = true, Name = "Сидоров Сергей", BirthDate = birth }));
            Assert.Equal(new[] { "ЮЛ" }, dao.GetNote(new PersonView { Name = "ооо \"Ромашка-1\"", Inn = "7701" }));
            // Unlike CheckPerson, GetNote finds nothing here even with the right INN, since the
            // name differs from the stored one only in case and quotes.
            Assert.Empty(dao.GetNote(new PersonView { Name = "ООО Ромашка-1", Inn = "7701" }));
            // GetById through IAbstractDAO is not implemented on this DAO.
            Assert.Throws<NotImplementedException>(() => ((IAbstractDAO<GuardControlDTO>)dao).GetById(1));
        }

        [Fact]
        public void GuardControlViewsReadTheRegister()
        {
            // The Code 9 inspectorate is saved first, because the entry points at it by Id. The
            // third entry has no inspectorate.
            var first = Add(new GuardControl { Name = "Ромашка", Inspectorate_Id = Add(new Inspectorate { Code = 9 }).Id });
            var second = Add(new GuardControl { Name = "Лютик", Inspectorate_Id = inspectorate.Id });
            var withoutInspectorate = Add(new GuardControl { Name = "Ромашка-2" });

            // GuardControlViewDAO lists only the entries that have an inspectorate, newest first.
            Assert.Equal(new[] { second.Id, first.Id }, new GuardControlViewDAO(unit).GetAll().Select(x => x.Id));
            var dao = new GuardControlViewNewDAO(unit);
            // The newer view also lists the entry without an inspectorate.
            Assert.Equal(3, dao.GetList(new BaseQueryParam()).Count);
            var param = new BaseQueryParam();
            // CONTAINS ignores case: "РОМАШ" finds both names containing "Ромашка", in Id order.
            param.AddSearchByField("Name", "CONTAINS", "РОМАШ");
            Assert.Equal(new[] { first.Id, withoutInspectorate.Id }, dao.GetList(param).Select(x => x.Id));
            // A second filter is added to the first rather than replacing it, so only the Code 9
            // entry is left.
            param.AddSearchByField("InspectorateCode", TypeTableFilterConsts.EQUALS, 9);
            Assert.Equal(first.Id, dao.GetList(param).Single().Id);
        }

        /// <summary>
        /// Every field is fixed except the engine number, the removal date and the owner, so two
        /// calls with the same engine and owner make duplicate rows.
        /// </summary>
        private CarConstraintRegister Constraint(string engine, DateTime? removal = null, Inspectorate owner = null)
        {
            return Add(new CarConstraintRegister
            {
                Inspectorate = owner ?? inspectorate, OwnerName = "Козлов", GrzNumber = "0001 АА 50", PsmSerie = "ТС", PsmNumber = 1, SvrSerie = "СВ", SvrNumber = 1,
                WorkNumber = "W", EngineNumber = engine, TransmissionNumber = "T", MainAxleNumber = "M", DateConstraint = new DateTime(2024, 1, 1), DateRemoval = removal
            });
        }

        [Fact]
        public void IsCarOnConstraintMatchesAnyNumberOfAnActiveConstraint()
        {
            // The removal date falls between the two dates checked below, so each match is tested
            // inside and after the active period.
            var constraint = Constraint("Д-1", new DateTime(2024, 6, 1));
            var dao = new CarConstraintRegisterDAO(unit);
            // A new view on each call keeps one loop pass's change out of the next. Its own
            // numbers match no constraint.
            Func<CarView> car = () => new CarView { GrzSerieNumber = "0002 АА 50", WorkNumber = "w2", EngineNumber = "Д-2", TransmissionNumber = "t2", MainAxleNumber = "m2" };
            var date = new DateTime(2024, 5, 1);

            Assert.False(dao.IsCarOnConstraint(car(), date));
            // A constraint with no numbers is not matched by a view with none, so here empty
            // values do not count as equal.
            Add(new CarConstraintRegister { Inspectorate = inspectorate, OwnerName = "Без номеров", DateConstraint = new DateTime(2024, 1, 1) });
            Assert.False(dao.IsCarOnConstraint(new CarView(), date));
            // Each action sets one number, or one series and number pair, to the constraint's
            // value; any one of them alone is enough to match.
            foreach (var match in new Action<CarView>[]
            {
                x => x.EngineNumber = "Д-1", x => x.GrzSerieNumber = "0001 АА 50", x => x.MainAxleNumber = "M",
                x => { x.PsmSerie = "ТС"; x.PsmNumber = 1; }, x => { x.DiscardSvrSerie = "СВ"; x.DiscardSvrNumber = 1; }
            })
            {
                var matching = car();
                match(matching);
                Assert.True(dao.IsCarOnConstraint(matching, date));
                // After the removal date the same view no longer matches.
                Assert.False(dao.IsCarOnConstraint(matching, new DateTime(2024, 7, 1)));
            }
            // With the removal date cleared the constraint has no end, so a date years later still
            // matches, here by transmission number.
            constraint.DateRemoval = null;
            unit.SaveChanges();
            var byTransmission = car();
            byTransmission.TransmissionNumber = "T";
            Assert.True(dao.IsCarOnConstraint(byTransmission, new DateTime(2030, 1, 1)));
        }

        [Fact]
        public void ConstraintsAreDeletedByIdAndDuplicatesRemovedPerInspectorate()
        {
            // Two rows with engine Д-1 in each inspectorate, plus single and doomed, which differ
            // from them only by engine number.
            var other = Add(new Inspectorate { Code = 2 });
            var first = Constraint("Д-1");
            Constraint("Д-1");
            var otherFirst = Constraint("Д-1", owner: other);
            Constraint("Д-1", owner: other);
            var single = Constraint("Д-2");
            var doomed = Constraint("Д-3");
            var dao = new CarConstraintRegisterWebDAO(unit);

            // Deleting doomed by Id leaves five rows.
            dao.Delete(new List<long> { doomed.Id });
            // The count is of surplus rows: the test's inspectorate has one (Д-1 twice). With
            // null, all inspectorates give 2, not the 3 that four Д-1 rows would give, so rows are
            // grouped per inspectorate.
            Assert.Equal(1, dao.GetCountDuplicate(inspectorate.Id));
            Assert.Equal(2, dao.GetCountDuplicate(null));

            // After DeleteDublicateStealing, the test's inspectorate has no duplicate left while
            // the other keeps its one.
            dao.DeleteDublicateStealing();
            Assert.Equal(0, dao.GetCountDuplicate(inspectorate.Id));
            Assert.Equal(1, dao.GetCountDuplicate(other.Id));
            // DeleteDuplicateConstraint with null clears the rest in every inspectorate.
            dao.DeleteDuplicateConstraint(null);
            Assert.Equal(0, dao.GetCountDuplicate(null));
            // In each group the row with the lowest Id is kept.
            Assert.Equal(new[] { first.Id, otherFirst.Id, single.Id }, unit.ExecuteQuery<long>("SELECT Id FROM CarConstraintRegisterSet ORDER BY Id"));
            // Ids that no longer exist are skipped.
            Assert.Equal(new[] { first.Id, single.Id }, dao.GetByIdsList(new List<long> { first.Id, single.Id, doomed.Id }).Select(x => x.Id));
        }

        [Fact]
        public void ConstraintWebDaoPagesTheView()
        {
            var ids = new[] { "Д-1", "Д-2", "Д-3" }.Select(x => Constraint(x).Id).ToList();
            var dao = new CarConstraintRegisterWebDAO(unit);
            int count;

            // The second argument is the number of rows skipped. Sorted by engine descending the
            // rows are Д-3, Д-2, Д-1; skipping one leaves Д-2 and Д-1 within the five taken. Count
            // is the total before paging.
            var page = dao.GetWithPaging(null, 1, 5, new List<long> { ids[0] }, "EngineNumber DESC", "", out count);
            Assert.Equal(3, count);
            Assert.Equal(new[] { ids[1], ids[0] }, page.Select(x => x.Id));
            // Only the Id passed in the list is flagged IsChecked.
            Assert.Equal(new[] { false, true }, page.Select(x => x.IsChecked));

            // The extra condition starts with AND and is appended to the query. It leaves two
            // rows, and the first of them by Id is taken.
            page = dao.GetWithPaging(null, 0, 1, null, "Id", " AND EngineNumber <> 'Д-1'", out count);
            Assert.Equal(2, count);
            Assert.Equal(ids[1], page.Single().Id);
            Assert.False(page.Single().IsChecked);
        }

        /// <summary>
        /// Makes one request item per answered person plus one extra item with no reply. Each
        /// answered item gets a reply pointing at a newly saved person, paired by the order of the
        /// item list.
        /// </summary>
        private FSSPRequest Request(params PhysicalPerson[] answered)
        {
            var request = Add(new FSSPRequest { FSSPRequestItem = answered.Select(x => new FSSPRequestItem()).ToList() });
            request.FSSPRequestItem.Add(new FSSPRequestItem());
            unit.SaveChanges();
            var items = request.FSSPRequestItem.ToList();
            for (var i = 0; i < answered.Length; i++)
            {
                Add(new FSSPReplyItem { FSSPRequestItem = items[i], Person_Id = Add(answered[i]).Id });
            }
            return request;
        }

        [Fact]
        public void FsspLimitationsAreAddedOncePerAnsweredPerson()
        {
            var request = Request(new PhysicalPerson { Surname = "Орлов", Firstname = "Олег", Middlename = "Олегович", BirthDate = birth },
                new PhysicalPerson { Surname = "Зайцев", Firstname = "Захар", Middlename = "Ильич", BirthDate = birth });
            var dao = new UTMLImitationByFSSPDAO(unit);

            // Calling twice must not add the persons again, and the unanswered item adds nothing.
            dao.AddByFSSPRequest(request);
            dao.AddByFSSPRequest(request);

            var limitations = unit.DbSet<UTMLimitationByFSSP>().OrderBy(x => x.Id).ToList();
            // One limitation per answered person, in the order of the replies.
            Assert.Equal(new[] { "Орлов", "Зайцев" }, limitations.Select(x => x.Surname));
            // Each limitation copies the birth date, is active from today and carries the Id of
            // the test's inspectorate, though the request sets none.
            Assert.All(limitations, x => Assert.Equal(new object[] { DateTime.Today, inspectorate.Id, birth }, new object[] { x.ActivateDate, x.Inspectorate_Id, x.BirthDate }));
        }

        [Fact]
        public void FsspWebDaoSearchesByFioAndPages()
        {
            // Three limitations share a surname and differ in first name; two of the first names
            // contain "Орлов".
            var names = new[] { "Орлов", "Орлова", "Зайцев" }.Select(x => Add(new UTMLimitationByFSSP { Surname = "Иванов", Firstname = x, ActivateDate = DateTime.Today, Inspectorate = inspectorate }).Id).ToList();
            var dao = new UTMLImitationByFSSPWebDAO(unit);
            // Each search pairs an FIO value with the surname in lower case.
            Func<string, Dictionary<string, SearchItem>> search = fio => new Dictionary<string, SearchItem> { { "FIO", new SearchItem { Value = fio } }, { "Surname", new SearchItem { Value = "иванов" } } };
            int count;

            // FIO "орлов" matches Орлов and Орлова. Taking one from the start, sorted by first
            // name descending, gives Орлова.
            var page = dao.GetUTMLimitationByFSSPWithPaging(0, 1, "Firstname DESC", "Id", out count, search("орлов"), null, null);
            Assert.Equal(2, count);
            Assert.Equal(names[1], page.Single().Id);

            // With no sort given, the fourth argument (Id) orders the rows. Skipping one of the
            // two leaves Орлова, which is in the selected list.
            page = dao.GetUTMLimitationByFSSPWithPaging(1, 5, null, "Id", out count, search("орлов"), null, new List<long> { names[1] });
            Assert.Equal(2, count);
            Assert.True(page.Single().IsSelected);

            // A blank FIO adds no condition, so all three come back, sorted by the fallback
            // Firstname: Зайцев, Орлов, Орлова.
            page = dao.GetUTMLimitationByFSSPWithPaging(0, 5, null, "Firstname", out count, search(" "), null, new List<long> { names[0] });
            Assert.Equal(3, count);
            Assert.Equal(new[] { names[2], names[0], names[1] }, page.Select(x => x.Id));
            Assert.Equal(1, page.Count(x => x.IsSelected));
            // No search at all returns every row.
            Assert.Equal(3, dao.GetUTMLimitationByFSSPWithPaging(0, 5, null, "Id", out count, null, null, null).Count);
        }
    }
}
