using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Единица работы на Entity Framework: наборы сущностей и SQL-запросы к той же базе.
    /// </summary>
    public abstract class UnitOfWorkBase : DbContext
    {
        protected UnitOfWorkBase(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        public System.Data.Entity.DbSet<T> DbSet<T>() where T : class
        {
            return Set<T>();
        }

        /// <summary>
        /// Параметры {0}, {1}... или именованные DbParameter.
        /// </summary>
        public IEnumerable<T> ExecuteQuery<T>(string sql, params object[] parameters)
        {
            return Database.SqlQuery<T>(sql, ToConnectionParameters(parameters));
        }

        public int ExecuteCommand(string sql, params object[] parameters)
        {
            return Database.ExecuteSqlCommand(sql, ToConnectionParameters(parameters));
        }

        /// <summary>
        /// DbParameter другого провайдера (например, SqlParameter) переносится на параметр
        /// провайдера этого подключения.
        /// </summary>
        private object[] ToConnectionParameters(object[] parameters)
        {
            var factory = DbProviderFactories.GetFactory(Database.Connection);
            return parameters.Select(x =>
            {
                var parameter = x as DbParameter;
                if (parameter == null)
                {
                    return x;
                }
                var own = factory.CreateParameter();
                own.ParameterName = parameter.ParameterName;
                own.Value = parameter.Value;
                return own;
            }).ToArray();
        }
    }
}
