/*
 * Full entity-DAO contract built on GetById: creating and adding, deleting with or without a
 * commit or only from the local context, reading, and EF validation of an item.
 */
using System.Collections.Generic;
using System.Data.Entity.Validation;

namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    public interface IAbstractDAO<T> : IAbstractGetIdDAO<T>
    {
        T Add(T entity);
        T Create();
        void Delete(T entity);
        void DeleteAndCommit(T entity);
        void DeleteFromLocal(T entity);
        List<T> GetAll();
        T GetByIdWithoutItems(long id);
        T GetLocalById(long id);
        T GetLocalByIdWithAllowIssueInContext(long id);
        DbEntityValidationResult Validate(T item);
    }
}
