using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Список через запятую между открывающей и закрывающей строкой: "(1,2,3)".
        /// </summary>
        public static string TransformListToString(this List<string> list, string open, string close)
        {
            return open + string.Join(",", list) + close;
        }
    }
}
