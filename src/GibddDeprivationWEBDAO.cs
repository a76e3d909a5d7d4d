/*
 * Finds GIBDD deprivation records for one person by exact surname, first name and birth date, then
 * applies the caller's dynamic filter and sort. All rows of the view are loaded into memory before
 * any filtering.
 */
using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using System.Linq;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.Stealing
{
    public class GibddDeprivationWebDAO : GibddDeprivationDAO
    {
        public GibddDeprivationWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        public List<GibddDeprivation> GetGibddDeprivationByPerson(string sortBy, string defaultSortBy, out int count,
                                                    IDictionary<string, SearchItem> searchBy,
                                                    IDictionary<string,string> searchByType,
                                                    string firstname, string surname, string middlename, DateTime personBirthDate)
        {
            IEnumerable<GibddDeprivation> result;
            result =
                DbSetView.ToList().
                    Where(x => x.Surname == surname && x.Firstname == firstname &&
                        (x.Middlename == middlename ||
                        ((middlename == "" || middlename == null) && x.Middlename == null))
                        && x.BirthDate == personBirthDate).WhereDynamic(searchBy,searchByType).OrderDynamic(sortBy, defaultSortBy);
            // The count covers all matches, since no paging is applied here.
            count = result.Count();
            return result.ToList();
        }
    }
}
