/*
 * Tests the DAOs and the helper that read the register of GIBDD deprivations. Each test runs on a
 * new database from DatabaseTest, where the constructor has already saved one deprivation for
 * ivanov with two articles. Rows are saved through the shared unit and then read back through a
 * DAO: by name and birth date, paged for the web, through the two views, by deprivation for the
 * articles, and through StealingHelper for the EPGU answer. The tests expect names to match
 * whatever their letter case, and a missing middle name to match a stored null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.EPGU.Arguments;
using IS.DaldeNia.Core.Data.Domain.EPGU.Web;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.Stealing.Helper;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.Stealing.Tests
{
    public class GibddDeprivationTests : DatabaseTest
    {
        private static readonly DateTime birth = new DateTime(1980, 5, 17);
        /// <summary>
        /// Saved in the constructor, so every test starts with this row, and its Id is the lowest
        /// of the test's deprivations.
        /// </summary>
        private readonly GibddDeprivation ivanov;

        public GibddDeprivationTests()
        {
            ivanov = Deprivation("Иванов", "Иван", "Иванович", birth, "12.8", "12.26");
        }

        /// <summary>
        /// Saves a deprivation in the test's inspectorate with a new inspector and one article row
        /// per string, in the given order. A null middle name or birth date is stored as given.
        /// </summary>
        private GibddDeprivation Deprivation(string surname, string firstname, string middlename, DateTime? birthDate, params string[] articles)
        {
            return Add(new GibddDeprivation
            {
                Surname = surname, Firstname = firstname, Middlename = middlename, BirthDate = birthDate, Inspectorate = inspectorate,
                Inspector = new Inspector { Name = "Инспектор" },
                GibddDeprivationArticle = articles.Select(x => new GibddDeprivationArticle { Article = x }).ToList()
            });
        }

        [Fact]
        public void DeprivationsAreFoundByNameAndBirthDate()
        {
            // Same full name but another birth date, so the lookups below must tell the two rows
            // apart by birth date alone.
            var namesake = Deprivation("Иванов", "Иван", "Иванович", new DateTime(1990, 1, 1));
            var dao = new GibddDeprivationDAO(unit);

            Assert.False(dao.IsNewDeprivation("Иванов", "Иван", "Иванович", birth));
            Assert.True(dao.IsNewDeprivation("Иванов", "Иван", "Иванович", new DateTime(1970, 1, 1)));
            // The overload taking the whole name as one string finds the existing row even with a
            // null birth date.
            Assert.False(dao.IsNewDeprivation("Иванов Иван Иванович", null));
            Assert.True(dao.IsNewDeprivation("Петров", "Иван", "Иванович", null));
            // Through the same unit the DAO hands back the very instance saved above, hence
            // Assert.Same.
            Assert.Same(ivanov, dao.GetByNameAndBirthdate("Иванов Иван Иванович", birth));
            Assert.Same(namesake, dao.GetByNameAndBirthdate("Иванов Иван Иванович", new DateTime(1990, 1, 1)));
            // Two words of the name and no birth date find nothing.
            Assert.Null(dao.GetByNameAndBirthdate("Иванов Иван", null));

            // A second unit of work reads the row afresh, so it is compared by Id. The mixed-case
            // names show that matching ignores case. Examinee carries the surname in FirstName and
            // the middle name in LastName.
            var found = new GibddDeprivationDAO(new UnitOfWork(false)).GetByExaminee(new Examinee { FirstName = "иванов", Name = "ИВАН", LastName = "иВанович", BirthDate = birth }).Single();
            Assert.Equal(ivanov.Id, found.Id);
            // The result must reach its inspectorate, its inspector and both articles.
            Assert.Equal(new object[] { "Инспекция", "Инспектор", 2 }, new object[] { found.Inspectorate.Name, found.Inspector.Name, found.GibddDeprivationArticle.Count });
        }

        [Fact]
        public void WebDaoFindsThePersonsDeprivations()
        {
            // A second row for the same person, plus two Petrov rows that differ only in the
            // middle name, one of them null.
            var second = Deprivation("Иванов", "Иван", "Иванович", birth);
            var noMiddleName = Deprivation("Петров", "Петр", null, birth);
            Deprivation("Петров", "Петр", "Петрович", birth);
            var dao = new GibddDeprivationWebDAO(unit);
            int count;

            // Only the two rows for the person match. "Id DESC" puts the newer one first, and
            // count holds the total found.
            var result = dao.GetGibddDeprivationByPerson("Id DESC", "Id", out count, null, null, "Иван", "Иванов", "Иванович", birth);
            Assert.Equal(2, count);
            Assert.Equal(new[] { second.Id, ivanov.Id }, result.Select(x => x.Id));
            // An empty or a null middle name selects the row stored without one, not the Petrovich
            // row.
            Assert.Equal(noMiddleName.Id, dao.GetGibddDeprivationByPerson(null, "Id", out count, null, null, "Петр", "Петров", "", birth).Single().Id);
            Assert.Equal(noMiddleName.Id, dao.GetGibddDeprivationByPerson(null, "Id", out count, null, null, "Петр", "Петров", null, birth).Single().Id);

            // A search on Id narrows the person's rows to one, and count follows the narrowed set.
            var searchBy = new Dictionary<string, SearchItem> { { "Id", new SearchItem { Value = second.Id.ToString() } } };
            Assert.Equal(second.Id, dao.GetGibddDeprivationByPerson(null, "Id", out count, searchBy, new Dictionary<string, string>(), "Иван", "Иванов", "Иванович", birth).Single().Id);
            Assert.Equal(1, count);
        }

        [Fact]
        public void ArticlesAreReadByDeprivation()
        {
            var dao = new GibddDeprivationArticleDAO(unit);

            // The articles come back in the order they were added, not sorted as text: as strings,
            // "12.26" would come before "12.8".
            Assert.Equal(new[] { "12.8", "12.26" }, dao.GetByGibddDeprivationId(ivanov.Id).Select(x => x.Article));
            // No deprivation has the next Id in this test, so the result is an empty list.
            Assert.Empty(dao.GetByGibddDeprivationId(ivanov.Id + 1));
        }

        [Fact]
        public void ViewDaoReadsTheRegisterAndDeletesADeprivationWithItsArticles()
        {
            var other = Add(new Inspectorate { Code = 3, Name = "Другая" });
            var second = Deprivation("Петров", "Петр", null, null, "12.8");
            // The second row is moved to another inspectorate and saved again, so the view below
            // covers rows outside the test's inspectorate.
            second.Inspectorate = other;
            unit.SaveChanges();
            var dao = new GibddDeprivationViewDAO(unit);

            // The newest row comes first.
            Assert.Equal(new[] { second.Id, ivanov.Id }, dao.GetAll().Select(x => x.Id));
            // Index 1 is ivanov, whose inspectorate code 7 comes from DatabaseTest.
            Assert.Equal(7, dao.GetAll()[1].InspectorateCode);

            // Deleting ivanov also removes its two articles: of the three article rows, only the
            // second row's one is left.
            dao.DeleteAndCommit(ivanov.Id);
            Assert.Equal(new[] { second.Id }, dao.GetAll().Select(x => x.Id));
            Assert.Equal(1, unit.ExecuteQuery<int>("SELECT COUNT(*) FROM GibddDeprivationArticleSet").Single());
        }

        [Fact]
        public void ViewNewDaoFiltersByThePersonOfTheParameter()
        {
            Deprivation("Иванов", "Иван", "Петрович", birth);
            Deprivation("Иванов", "Иван", null, new DateTime(1990, 1, 1));
            var dao = new GibddDeprivationViewNewDAO(unit);

            // With no person filter, all three rows come back.
            Assert.Equal(3, dao.GetList(new BaseQueryParam()).Count);
            // A surname alone changes nothing while IsByPerson is false, so the count stays 3.
            Assert.Equal(3, dao.GetList(new GibddDeprivationByPersonQueryParam { Surname = "Петров" }).Count);
            // Surname and middle name match whatever their case. The Petrovich row and the row
            // born in another year drop out.
            var byPerson = new GibddDeprivationByPersonQueryParam { IsByPerson = true, Surname = "иванов", Firstname = "Иван", Middlename = "ИВАНОВИЧ", PersonBirthDate = birth };
            Assert.Equal(ivanov.Id, dao.GetList(byPerson).Single().Id);
            // Without a middle name, both rows with this name and birth date match, but the row
            // with the other birth date still does not.
            byPerson = new GibddDeprivationByPersonQueryParam { IsByPerson = true, Surname = "Иванов", Firstname = "Иван", PersonBirthDate = birth };
            Assert.Equal(2, dao.GetList(byPerson).Count);

            // Leaving out the birth date while IsByPerson is set throws a plain Exception with
            // this message.
            var error = Assert.Throws<Exception>(() => dao.GetList(new GibddDeprivationByPersonQueryParam { IsByPerson = true, Surname = "Иванов", Firstname = "Иван" }));
            Assert.Equal("Для запроса лишений по лицу параметры фамилия, имя и дата рождения обязательны.", error.Message);
        }

        [Fact]
        public void CheckDeprivationByGibddAnswersForTheEpgu()
        {
            // StealingHelper gets no unit of work, yet it finds the row saved through unit, and
            // the names match whatever their case.
            var argument = new CheckDeprivationEPGUArgument { Surname = "ИВАНОВ", FirstName = "иван", MiddleName = "Иванович", BirthDate = birth };
            var found = StealingHelper.CheckDeprivationByGibdd(argument);
            // A hit gives the row's Id, the message and the status НеПодтвержден.
            Assert.Equal(new object[] { ivanov.Id, "Есть лишение по матер.ГИБДД", Status.НеПодтвержден }, new object[] { found.Id, found.Message, found.Status });

            // A null middle name still matches.
            argument.MiddleName = null;
            Assert.Equal(ivanov.Id, StealingHelper.CheckDeprivationByGibdd(argument).Id);

            // A different middle name finds nothing: Id is null and the status is Подтвержден.
            argument.MiddleName = "Петрович";
            var missing = StealingHelper.CheckDeprivationByGibdd(argument);
            Assert.Equal(new object[] { null, "Отсутствуют лишения по матер. ГИБДД", Status.Подтвержден }, new object[] { missing.Id, missing.Message, missing.Status });
            argument.MiddleName = null;
            // A birth date one day off is enough to miss.
            argument.BirthDate = new DateTime(1980, 5, 18);
            Assert.Equal(Status.Подтвержден, StealingHelper.CheckDeprivationByGibdd(argument).Status);
        }
    }
}
