using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    /// <summary>
    /// Представление БД, читаемое по запросу наследника с полями поиска параметра.
    /// </summary>
    public abstract class AbstractViewDAO<T>
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractViewDAO(UnitOfWorkBase unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        protected abstract string GetMainQueryString(BaseQueryParam param);

        /// <summary>
        /// Строки запроса, отобранные полями поиска: строки - без учета регистра, равенство для
        /// EQUALS и вхождение для прочих типов; значения передаются параметрами.
        /// </summary>
        public List<T> GetList(BaseQueryParam param)
        {
            var sql = "SELECT * FROM (" + GetMainQueryString(param) + ") q WHERE 1 = 1";
            var values = new List<object>();
            foreach (var field in param.SearchFields)
            {
                var equals = field.Value.Key == TypeTableFilterConsts.EQUALS;
                var value = field.Value.Value;
                if (value is string)
                {
                    sql += string.Format(equals ? " AND UPPER({0}) = UPPER({{{1}}})" : " AND UPPER({0}) LIKE UPPER({{{1}}})", field.Key, values.Count);
                    values.Add(equals ? value : "%" + value + "%");
                }
                else
                {
                    sql += string.Format(" AND {0} = {{{1}}}", field.Key, values.Count);
                    values.Add(value);
                }
            }
            return _unitOfWork.ExecuteQuery<T>(sql, values.ToArray()).ToList();
        }
    }
}
