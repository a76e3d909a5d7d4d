/*
 * Minimal DAO contract: fetch one entity by its long key.
 */
namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    public interface IAbstractGetIdDAO<T>
    {
        T GetById(long id);
    }
}
