/*
 * Records UTM limitations for people named in FSSP replies. DbSetView loads each limitation with
 * its Inspectorate. AddByFSSPRequest walks a request's items and finds each reply's person, adding
 * one limitation per person dated today unless an equal one exists. All additions are saved in one
 * SaveChanges at the end.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;


namespace IS.DaldeNia.DAL.Stealing
{
    public class UTMLImitationByFSSPDAO:AbstractDAO<UTMLimitationByFSSP>
    {
          public UTMLImitationByFSSPDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override IQueryable<UTMLimitationByFSSP> DbSetView
        {
            get { return DbSet.Include(x => x.Inspectorate); }
        }

        public void AddByFSSPRequest(FSSPRequest req)
        {
            DateTime now = DateTime.Now;
            // The time of day is cut off so that every limitation made on one day compares equal
            // by date.
            var activateDate = new DateTime(now.Year, now.Month, now.Day);
            foreach (var reqItem in req.FSSPRequestItem)
            {
                // SingleOrDefault throws if an item has more than one reply; items without a reply
                // or without a person are skipped.
                var replyItem = _unitOfWork.DbSet<FSSPReplyItem>().SingleOrDefault(x => x.FSSPRequestItem.Id == reqItem.Id);
                if (replyItem != null)
                {
                    var php = _unitOfWork.DbSet<PhysicalPerson>().SingleOrDefault(x => x.Id == replyItem.Person_Id);
                    if (php != null)
                    {
                        Expression<Func<UTMLimitationByFSSP, bool>> sameLimitation = x => x.ActivateDate == activateDate && x.BirthDate == php.BirthDate && x.Firstname == php.Firstname && x.Surname == php.Surname && x.Middlename == php.Middlename && x.Inspectorate_Id == Current.Inspectorate_Id;
                        // Checking DbSet.Local as well as the database catches limitations added
                        // earlier in this same loop but not yet saved, so two items for the same
                        // person give one row.
                        if (!DbSet.Local.AsQueryable().Any(sameLimitation) && !DbSet.Any(sameLimitation))
                        {
                            DbSet.Add(new UTMLimitationByFSSP
                                          {
                                              ActivateDate = activateDate,
                                              BirthDate = php.BirthDate,
                                              Firstname = php.Firstname,
                                              Surname = php.Surname,
                                              Middlename = php.Middlename,
                                              Inspectorate_Id = Current.Inspectorate_Id
                                          });
                        }
                    }
                }
            }
            _unitOfWork.SaveChanges();
        }
    }
}
