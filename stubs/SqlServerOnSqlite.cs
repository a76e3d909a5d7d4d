// STAND-IN, not product code: "SQL Server on SQLite". SQL Server cannot run on the build
// machines, so the tests and the example run the system's T-SQL schema (Database/Schema.sql of
// IS.DaldeNia.Core) and the DAOs' SQL on a SQLite file through Entity Framework 6. Every answer
// is computed by SQLite; the T-SQL forms that SQLite lacks are rewritten by TSqlRewriter.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerOnSqlite
{
    public static class SqlServerOnSqliteDatabase
    {
        private static readonly object sync = new object();
        private static bool configured;

        /// <summary>
        /// Path of the database file that every unit of work connects to, whatever its connection name.
        /// </summary>
        public static string DatabaseFile { get; private set; }

        /// <summary>
        /// Builds a new database file from the schema script (in the program's folder by default)
        /// and points every unit of work at it.
        /// </summary>
        public static void Create(string databaseFile, string schemaFile = null)
        {
            lock (sync)
            {
                if (!configured)
                {
                    SqlServerFunctions.Register();
                    DbConfiguration.SetConfiguration(new Configuration());
                    configured = true;
                }
                SQLiteConnection.ClearAllPools();
                File.Delete(databaseFile);
                DatabaseFile = databaseFile;
                var script = File.ReadAllText(schemaFile ?? Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql"));
                script = Regex.Replace(script, @"^\s*--.*$", "", RegexOptions.Multiline);
                using (var connection = new SQLiteConnection(ConnectionString(databaseFile)))
                {
                    connection.Open();
                    foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(x => x.Trim().Length > 0))
                    {
                        if (!TSqlRewriter.Define(batch))
                        {
                            using (var command = connection.CreateCommand())
                            {
                                command.CommandText = TSqlRewriter.Rewrite(batch);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        private static string ConnectionString(string databaseFile)
        {
            return "Data Source=" + databaseFile;
        }

        private class Configuration : DbConfiguration
        {
            public Configuration()
            {
                SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
                SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
                SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
                SetDefaultConnectionFactory(new DatabaseFileConnectionFactory());
                AddInterceptor(new TSqlInterceptor());
            }
        }

        private class DatabaseFileConnectionFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                return new SQLiteConnection(ConnectionString(DatabaseFile));
            }
        }

        private class TSqlInterceptor : DbCommandInterceptor
        {
            public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
            {
                command.CommandText = TSqlRewriter.Rewrite(command.CommandText);
            }

            public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
            {
                command.CommandText = TSqlRewriter.Rewrite(command.CommandText);
            }

            public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
            {
                command.CommandText = TSqlRewriter.Rewrite(command.CommandText);
            }
        }
    }
}
