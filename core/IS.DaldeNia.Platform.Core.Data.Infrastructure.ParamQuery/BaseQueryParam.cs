using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Параметры запроса к представлению: поля поиска с типом фильтра и значением.
    /// </summary>
    public class BaseQueryParam
    {
        private readonly Dictionary<string, KeyValuePair<string, object>> searchFields = new Dictionary<string, KeyValuePair<string, object>>();

        /// <summary>
        /// Поле поиска: имя столбца, тип фильтра (TypeTableFilterConsts) и значение.
        /// </summary>
        public IDictionary<string, KeyValuePair<string, object>> SearchFields
        {
            get { return searchFields; }
        }

        public void AddSearchByField(string field, string filterType, object value)
        {
            searchFields[field] = new KeyValuePair<string, object>(filterType, value);
        }
    }
}
