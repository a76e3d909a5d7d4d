/*
 * Checks whether a person or organisation is on the guard-control list and reads the notes stored
 * for matches. CheckPerson picks its branch by PersonGroupName and runs raw SQL through the unit
 * of work, while GetNote picks by IsPhysical and queries DbSet through LINQ.
 * GuardControlDTOFakeDAO reuses these queries under the DTO interface.
 */
using System;
using IS.DaldeNia.Core.Data.Domain.Stealing.Views;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.DAL.Stealing
{
    public class GuardControlDAO : AbstractDAO<GuardControl>
    {
        
        public GuardControlDAO(UnitOfWorkBase context)
            : base(context)
        { }

        /// <summary>
        /// Провека наличия человека или организации на Контроль охраны ПК
        /// </summary>
        public bool CheckPerson(PersonView person)
        {
            GuardControl control = null;
            //ФЛ
            if (person.PersonGroupName == "ФЛ")
            {
                // Individuals ("ФЛ") must match Name and BirthDate exactly; TOP 1 is enough
                // because only existence matters.
                control = _unitOfWork.ExecuteQuery<GuardControl>(
                    @"SELECT top 1 * FROM [dbo].[GuardControlSet] WHERE [Name] = {0} AND [BirthDate] = {1}"
                    , person.Name, person.BirthDate).FirstOrDefault();
            }
            else //ЮЛ и ИП
            {
                // Legal entities and sole traders are compared on a normalised name: both this C#
                // chain and the SQL REPLACE chain upper-case the name and strip spaces, #, _, -,
                // parentheses, *, double quotes and single quotes, so "Alpha-Beta (X)" and
                // "ALPHABETA X" both become ALPHABETAX.
                var name = person.Name == null ? null : person.Name.ToUpper().Replace("\"", "").Replace("''", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("'", "");

                            // The INN condition is ISNULL(INN, ISNULL({1},'')) = ISNULL({1},''):
                            // with person.Inn "123" a row matches if its INN is "123" or NULL;
                            // with no Inn only rows whose INN is NULL or empty match.
                            control = _unitOfWork.ExecuteQuery<GuardControl>(@"SELECT *
                      FROM [dbo].[GuardControlSet]
                      WHERE UPPER(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(Name,' ',''),'#',''),'_',''),'-',''),')',''),'(',''),'*',''),'""',''),'''','')) = {0}
                      AND ISNULL(INN,ISNULL({1},'')) = ISNULL({1},'')", name, person.Inn).FirstOrDefault();
            }


            return control != null;
            
        }

        public List<string> GetNote(PersonView person)
        {
            if (person.IsPhysical)
            {
                // Unlike CheckPerson, names here are compared exactly without normalisation, the
                // branch follows IsPhysical and IsPhysicalPerson, and every matching note is
                // returned, giving an empty list when nothing matches.
                return DbSet.Where(x => x.IsPhysicalPerson && person.Name == x.Name && x.BirthDate == person.BirthDate).Select(x=>x.Note).ToList();
            }
            return DbSet.Where(x => x.IsPhysicalPerson == false && person.Name == x.Name && x.INN == person.Inn).Select(x=>x.Note).ToList();
        }
    }

    /// <summary>
    /// Exposes the inherited GuardControlDAO queries under IAbstractDAO&lt;GuardControlDTO&gt;;
    /// each DTO member below throws NotImplementedException, so only the inherited methods do work.
    /// </summary>
    public class GuardControlDTOFakeDAO : GuardControlDAO, IAbstractDAO<GuardControlDTO>
    {
        public GuardControlDTOFakeDAO(UnitOfWorkBase uow)
            : base(uow)
        { }

        public GuardControlDTO Add(GuardControlDTO entity)
        {
            throw new NotImplementedException();
        }

        public void Delete(GuardControlDTO entity)
        {
            throw new NotImplementedException();
        }

        public void DeleteAndCommit(GuardControlDTO entity)
        {
            throw new NotImplementedException();
        }

        public void DeleteFromLocal(GuardControlDTO entity)
        {
            throw new NotImplementedException();
        }

        public System.Data.Entity.Validation.DbEntityValidationResult Validate(GuardControlDTO item)
        {
            throw new NotImplementedException();
        }

        GuardControlDTO IAbstractDAO<GuardControlDTO>.Create()
        {
            throw new NotImplementedException();
        }

        List<GuardControlDTO> IAbstractDAO<GuardControlDTO>.GetAll()
        {
            throw new NotImplementedException();
        }

        GuardControlDTO IAbstractGetIdDAO<GuardControlDTO>.GetById(long id)
        {
            throw new NotImplementedException();
        }

        GuardControlDTO IAbstractDAO<GuardControlDTO>.GetByIdWithoutItems(long id)
        {
            throw new NotImplementedException();
        }

        GuardControlDTO IAbstractDAO<GuardControlDTO>.GetLocalById(long id)
        {
            throw new NotImplementedException();
        }

        GuardControlDTO IAbstractDAO<GuardControlDTO>.GetLocalByIdWithAllowIssueInContext(long id)
        {
            throw new NotImplementedException();
        }
    }
}
