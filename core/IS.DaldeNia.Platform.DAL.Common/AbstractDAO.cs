/*
 * Base entity DAO over a shared UnitOfWorkBase: reads and deletes go through its DbSet, and only
 * DeleteAndCommit saves changes.
 */
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public abstract class AbstractDAO<T> where T : class
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractDAO(UnitOfWorkBase context)
        {
            _unitOfWork = context;
        }

        protected System.Data.Entity.DbSet<T> DbSet
        {
            get { return _unitOfWork.DbSet<T>(); }
        }

        /// <summary>
        /// Набор для чтения; наследники добавляют связанные сущности.
        /// </summary>
        protected virtual IQueryable<T> DbSetView
        {
            get { return DbSet; }
        }

        public T GetById(long id)
        {
            // Find checks the context's tracked entities before querying the database, and returns
            // null for an unknown id.
            return DbSet.Find(id);
        }

        public void Delete(T entity)
        {
            DbSet.Remove(entity);
        }

        public virtual void DeleteAndCommit(long id)
        {
            // For an unknown id GetById gives null, Remove throws, and nothing is saved.
            Delete(GetById(id));
            _unitOfWork.SaveChanges();
        }
    }
}
