/*
 * Serves paged and filtered lists of Stealing records, working in memory after loading whole sets.
 * GetStealingCarsWithPaging returns a total count and one page, flagging the rows the caller has
 * selected. GetFilteredAndOrderData applies the same dynamic filter and sort to a list the caller
 * already has.
 */
using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.Stealing
{
    public class StealingWebDAO : StealingDAO
    {
        public StealingWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        public List<Core.Data.Stealing> GetStealingCarsWithPaging(int start, int limit, string sortBy, string defaultSortBy, out int count
                                                    , IDictionary<string, SearchItem> searchBy, IDictionary<string,string> searchByType,List<long> listSelectedIds)
        {
            if (listSelectedIds != null && listSelectedIds.Count > 0)
            {
                // Each loaded row gets IsSelected set from the selection before filtering, so
                // checked rows keep their flag on whichever page they land.
                count =
                    _unitOfWork.DbSet<Core.Data.Stealing>()
                        .ToList().Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x; })
                        .WhereDynamic(searchBy,searchByType).Count();
                return
                    DbSetView.ToList()
                        .Select(x => { x.IsSelected = listSelectedIds.Contains(x.Id); return x; })
                        .AsParallel().
                        WhereDynamic(searchBy,searchByType).
                        OrderDynamic(sortBy, defaultSortBy).Skip(start)
                        .Take(limit).ToList();
            }
            // Without a selection the count comes from DbSet and the page from DbSetView, skipping
            // start rows and taking up to limit.
            count = DbSet.ToList().WhereDynamic(searchBy,searchByType).Count();
            return
                DbSetView.ToList()
                    .WhereDynamic(searchBy, searchByType)
                    .OrderDynamic(sortBy, defaultSortBy).Skip(start)
                    .Take(limit).ToList();
        }

        public List<Core.Data.Stealing> GetFilteredAndOrderData(List<Core.Data.Stealing> inputList, IDictionary<string, SearchItem> searchBy,
                                                IDictionary<string,string> searchByType, string sort, string defaultSort)
        {
            // No paging here; the whole input list is filtered and ordered.
            return inputList.WhereDynamic(searchBy, searchByType).
               OrderDynamic(sort, defaultSort).ToList();
                
        }


    }
}
