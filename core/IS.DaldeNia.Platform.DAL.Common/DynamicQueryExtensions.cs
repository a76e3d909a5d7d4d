using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Фильтр и сортировка списка по именам свойств, заданным таблицей на странице.
    /// </summary>
    public static class DynamicQueryExtensions
    {
        /// <summary>
        /// Для каждого поля с непустым значением: совпадение без учета регистра, если тип фильтра
        /// EQUALS, иначе вхождение без учета регистра.
        /// </summary>
        public static IEnumerable<T> WhereDynamic<T>(this IEnumerable<T> source, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType)
        {
            if (searchBy == null)
            {
                return source;
            }
            foreach (var search in searchBy.Where(x => x.Value != null && !string.IsNullOrEmpty(x.Value.Value)))
            {
                var property = typeof(T).GetProperty(search.Key);
                var value = search.Value.Value;
                var equals = searchByType != null && searchByType.ContainsKey(search.Key) && searchByType[search.Key] == TypeTableFilterConsts.EQUALS;
                source = source.Where(x =>
                {
                    var itemValue = Convert.ToString(property.GetValue(x, null));
                    return equals
                        ? string.Equals(itemValue, value, StringComparison.OrdinalIgnoreCase)
                        : itemValue.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                });
            }
            return source;
        }

        /// <summary>
        /// Сортировка по свойству "Name" или "Name DESC"; при пустом sortBy - по defaultSortBy.
        /// </summary>
        public static IEnumerable<T> OrderDynamic<T>(this IEnumerable<T> source, string sortBy, string defaultSortBy)
        {
            var sort = string.IsNullOrWhiteSpace(sortBy) ? defaultSortBy : sortBy;
            if (string.IsNullOrWhiteSpace(sort))
            {
                return source;
            }
            var parts = sort.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var property = typeof(T).GetProperty(parts[0]);
            Func<T, object> key = x => property.GetValue(x, null);
            return parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                ? source.OrderByDescending(key)
                : source.OrderBy(key);
        }
    }
}
