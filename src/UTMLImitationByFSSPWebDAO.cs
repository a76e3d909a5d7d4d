/*
 * Returns one page of FSSP limitation records for a web grid, together with the count of all
 * records that pass the filters. The free-text FIO entry is taken out of the search dictionary and
 * matched by hand against the name parts, while the remaining entries go through WhereDynamic.
 * When selected ids are supplied, IsSelected is set on each loaded record before filtering.
 * Filtering, sorting and paging all run in memory after the whole set has been loaded with ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.Stealing
{
    /// <summary>
    /// Adds a paged, filtered query to the base DAO, using its _unitOfWork for counting and
    /// DbSetView for the returned rows.
    /// </summary>
    public class UTMLImitationByFSSPWebDAO : UTMLImitationByFSSPDAO
    {
        public UTMLImitationByFSSPWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        
        // Получить список ограничений ФССП с пейджингом (только Web версия)
        public List<UTMLimitationByFSSP> GetUTMLimitationByFSSPWithPaging(int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType,List<long> listSelectedIds)
        {
            // An empty searchFIO means no name filter is applied.
            var searchFIO = "";
            if (searchBy != null && searchBy.Keys.Contains("FIO"))
            {
                searchFIO = searchBy["FIO"].Value;
                // The FIO key is removed from the caller's own dictionary so that WhereDynamic
                // never sees it, which means this call changes the caller's searchBy.
                searchBy.Remove("FIO");
            }
            
            // Four branches cover selected ids given or not and FIO given or not; each one
            // computes count first and then the page.
            if (listSelectedIds != null&&listSelectedIds.Count>0)
            {
                if (!string.IsNullOrWhiteSpace(searchFIO))
                {
                    // count is taken from the full DbSet and the page from DbSetView, after the
                    // same filters, so count is the total before Skip and Take.
                    count =_unitOfWork.DbSet<UTMLimitationByFSSP>().ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x;}).ToList().WhereDynamic(searchBy, searchByType).ToList().Where(x =>
                                                                                                                                                                                                    (x.Firstname != null && x.Firstname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                                                                                                                    (x.Surname != null && x.Surname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                                                                                                                    (x.Middlename != null && x.Middlename.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0)).ToList().Count();
                    // IsSelected is true when the record's Id is in listSelectedIds; AsParallel
                    // may reorder rows, but OrderDynamic sorts them afterwards, so page order
                    // follows sortBy or defaultSortBy.
                    return DbSetView.ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x;}).ToList().AsParallel().WhereDynamic(searchBy, searchByType).ToList().Where(x =>
                                                                                                                                                                             (x.Firstname != null && x.Firstname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                                                                                             (x.Surname != null && x.Surname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                                                                                             (x.Middlename != null && x.Middlename.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0)).ToList().OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
                }

                count = _unitOfWork.DbSet<UTMLimitationByFSSP>().ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x;}).ToList().WhereDynamic(searchBy, searchByType).ToList().Count();
                // start is the number of sorted rows to skip and limit is the page size, so start
                // 20 with limit 10 returns rows 21 to 30, or fewer near the end.
                return DbSetView.ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x;}).ToList().AsParallel().WhereDynamic(searchBy, searchByType).ToList().OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
            }
            
            // Without selected ids, IsSelected is left as loaded.
            if (!string.IsNullOrWhiteSpace(searchFIO))
            {
                // A record passes when searchFIO is a case-insensitive substring of any non-null
                // name part; for example 'ива' matches the surname 'Иванов' even if the first name
                // is null.
                count =_unitOfWork.DbSet<UTMLimitationByFSSP>().ToList().WhereDynamic(searchBy, searchByType).Where(x =>
                                                                                                           (x.Firstname != null && x.Firstname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                           (x.Surname != null && x.Surname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                                           (x.Middlename != null && x.Middlename.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0)).Count();
                return DbSetView.ToList().WhereDynamic(searchBy, searchByType).Where(x =>
                                                                                     (x.Firstname != null && x.Firstname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                     (x.Surname != null && x.Surname.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0) ||
                                                                                     (x.Middlename != null && x.Middlename.IndexOf(searchFIO, StringComparison.InvariantCultureIgnoreCase) >= 0)).OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
            }

            // With no FIO and no selected ids, only the WhereDynamic filters apply, and a null
            // searchBy reaches WhereDynamic unchanged.
            count = _unitOfWork.DbSet<UTMLimitationByFSSP>().ToList().WhereDynamic(searchBy, searchByType).Count();
            return DbSetView.ToList().WhereDynamic(searchBy, searchByType).OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
        }
    }
}
