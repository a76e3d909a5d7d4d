using System;
using System.Linq.Expressions;

namespace IS.DaldeNia.Platform.Common
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Имя свойства из выражения: (Stealing x) => x.VIN дает "VIN".
        /// </summary>
        public static string GetPropertyName<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
