using System;
using System.IO;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using SqlServerOnSqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IS.DaldeNia.DAL.Stealing.Tests
{
    /// <summary>
    /// Each test gets a new database built by the stand-in, a unit of work on it and a signed-in
    /// user's inspectorate.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly UnitOfWork unit;
        protected readonly Inspectorate inspectorate;

        protected DatabaseTest()
        {
            SqlServerOnSqliteDatabase.Create(Path.Combine(Path.GetTempPath(), "daldenia-tests.db"));
            unit = new UnitOfWork(true);
            inspectorate = Add(new Inspectorate { Code = 7, Name = "Инспекция" });
            Current.Inspectorate = inspectorate;
        }

        protected T Add<T>(T entity) where T : class
        {
            unit.DbSet<T>().Add(entity);
            unit.SaveChanges();
            return entity;
        }

        /// <summary>
        /// A row of columns that no entity maps, inserted by SQL; returns its Id.
        /// </summary>
        protected long Insert(string table, object row)
        {
            var columns = row.GetType().GetProperties();
            unit.ExecuteCommand(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                string.Join(",", columns.Select(x => x.Name)), string.Join(",", columns.Select((x, i) => "{" + i + "}"))),
                columns.Select(x => x.GetValue(row)).ToArray());
            return unit.ExecuteQuery<long>("SELECT MAX(Id) FROM " + table).First();
        }

        public void Dispose()
        {
            unit.Dispose();
        }
    }
}
