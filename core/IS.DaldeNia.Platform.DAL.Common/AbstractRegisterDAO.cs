/*
 * Subclasses name a view and its order, and GetAll reads the whole view through the unit of work
 * in that order. DeleteAndCommit refuses by default and names the register in its error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Реестр, читаемый из представления БД.
    /// </summary>
    public abstract class AbstractRegisterDAO<T>
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractRegisterDAO(UnitOfWorkBase context)
        {
            _unitOfWork = context;
        }

        /// <summary>
        /// Имя источника данных для журнала
        /// </summary>
        protected abstract string registerName { get; }

        /// <summary>
        /// Имя представления в БД
        /// </summary>
        protected abstract string viewName { get; }

        protected abstract string orderBy { get; }

        public virtual List<T> GetAll()
        {
            // orderBy is placed after ORDER BY exactly as given, so it may hold several columns or
            // a direction, as in "Code, Id DESC".
            return _unitOfWork.ExecuteQuery<T>("SELECT * FROM " + viewName + " ORDER BY " + orderBy).ToList();
        }

        public virtual void DeleteAndCommit(long id)
        {
            // A register that allows deletion overrides this; otherwise every id, whether it
            // exists or not, gets this exception.
            throw new NotSupportedException(string.Format("Удаление из реестра \"{0}\" не поддерживается", registerName));
        }
    }
}
