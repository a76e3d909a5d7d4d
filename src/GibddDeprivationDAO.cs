/*
 * Reads and checks traffic-police licence deprivation records by a person's name and birth date.
 * The name lookups join surname, first name and middle name with spaces on both sides of the
 * comparison, so callers must pass the name in that same order. DbSetView eager-loads the
 * inspectorate, inspector and articles, while the name checks query the bare DbSet.
 */
using System;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Taltator = IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Stealing
{
    public class GibddDeprivationDAO : AbstractDAO<GibddDeprivation>
    {
        public GibddDeprivationDAO(UnitOfWorkBase context)
            : base(context)
        { }

        /// <summary>
        /// Queries built on this view bring Inspectorate, Inspector and GibddDeprivationArticle
        /// with each record, as GetByExaminee's results do.
        /// </summary>
        protected override IQueryable<GibddDeprivation> DbSetView 
        {
            get 
            {
                return DbSet.Include(x => x.Inspectorate)
                    .Include(x => x.Inspector)
                    .Include(x => x.GibddDeprivationArticle);
            }
        }

        public bool IsNewDeprivation(string surname, string firstname, string middlename, DateTime? birthDate)
        {
            try
            {
                // Trim removes only outer spaces: surname "A", first name "B" and a blank middle
                // name give "A B", while inner single spaces stay as the stored side expects.
                string name = (surname + " " + firstname + " " + middlename).Trim();
                return IsNewDeprivation(name, birthDate);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ExceptionHelper.GetCurrentMethodName(), ex);
            }
        }

        public bool IsNewDeprivation(string name, DateTime? birthDate)
        {
            // With no birth date, any record with the same full name counts as existing whatever
            // its birth date, so the result is false.
            if (birthDate != null)
            {
                GibddDeprivation gibddDeprivation = DbSet.FirstOrDefault(x => (x.Surname + " " + x.Firstname + " " + x.Middlename == name) && (x.BirthDate == birthDate));
                if (gibddDeprivation != null)
                    return false;
            }
            else
            {
                GibddDeprivation gibddDeprivation = DbSet.FirstOrDefault(x => (x.Surname + " " + x.Firstname + " " + x.Middlename == name));
                if (gibddDeprivation != null)
                    return false;
            }
            return true;
        }

        public GibddDeprivation GetByNameAndBirthdate(string name, DateTime? birthDate)
        {
            return birthDate != null ? DbSet.FirstOrDefault(x => (x.Surname + " " + x.Firstname + " " + x.Middlename == name) && (x.BirthDate == birthDate)) :
                DbSet.FirstOrDefault(x => (x.Surname + " " + x.Firstname + " " + x.Middlename == name));
        }

        public List<GibddDeprivation> GetByExaminee(Examinee examinee)
        {
            return DbSetView.Where(p =>
                p.Surname.ToUpper() == examinee.FirstName.ToUpper() &&
                p.Firstname.ToUpper() == examinee.Name.ToUpper() &&
                p.Middlename.ToUpper() == examinee.LastName.ToUpper() &&
                p.BirthDate == examinee.BirthDate).ToList();
        }
    }
}
