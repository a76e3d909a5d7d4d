/*
 * Pages StealingSpecialDocument records in memory and provides the SQL paging wrapper used by the
 * other web DAOs. GetGibddDeprivationWithPaging loads whole sets and optionally flags the rows the
 * caller had selected. It then filters them with the dynamic search and a case-insensitive
 * MSH-type substring, and returns the total along with one page.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.Stealing
{
    public class StealingSpecialDocumentWebDAO : StealingSpecialDocumentDAO
    {
        public StealingSpecialDocumentWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public List<StealingSpecialDocument> GetGibddDeprivationWithPaging(int start, int limit,
                                                string sortBy, string defaultSortBy,string valueToSearchMSH, out int count,
                                                IDictionary<string, IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery.SearchItem> searchBy,
                                                IDictionary<string,string> searchByType,List<long> listSelectedIds)
        {
            if (listSelectedIds != null && listSelectedIds.Count > 0)
            {
                // Each row whose Id is in the selection is flagged before filtering, so the flag
                // survives into the returned page; the count is computed over the DbSet and the
                // page over DbSetView.
                count =
                    _unitOfWork.DbSet<StealingSpecialDocument>()
                        .ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x; })
                        .WhereDynamic(searchBy, searchByType).Where(x => x.IsLostMshType.IndexOf(valueToSearchMSH, System.StringComparison.InvariantCultureIgnoreCase) >= 0).Count();
                return
                    DbSetView.ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x; })
                        .AsParallel().WhereDynamic(searchBy, searchByType)
                        .OrderDynamic(sortBy, defaultSortBy).Where(x => x.IsLostMshType.IndexOf(valueToSearchMSH, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        .Skip(start)
                        .Take(limit).ToList();
            }
            count =
                _unitOfWork.DbSet<StealingSpecialDocument>()
                    .ToList()
                    .WhereDynamic(searchBy,searchByType).Where(x => x.IsLostMshType.IndexOf(valueToSearchMSH, System.StringComparison.InvariantCultureIgnoreCase) >= 0).Count();
            // Without a selection IsSelected is left as loaded; an empty valueToSearchMSH matches
            // every row, because IndexOf of an empty string returns 0.
            return
                DbSetView.ToList()
                    .WhereDynamic(searchBy,searchByType).Where(x => x.IsLostMshType.IndexOf(valueToSearchMSH, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderDynamic(sortBy, defaultSortBy)
                    .Skip(start)
                    .Take(limit).ToList();
        }
        /// <summary>
        /// Wraps query s so that row_number, ordered by sort with Id breaking ties, numbers its
        /// rows, and keeps rows start+1 through start+limit inclusive; for start 20 and limit 10
        /// that is rows 21 to 30. sort is pasted in as SQL text and must be a valid ORDER BY list.
        /// </summary>
        public static string GetPaging(string s, int start, int limit, string sort)
        {
            return string.Format("select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + sort, s, start + 1, start + limit, sort);
        }
    }
}
