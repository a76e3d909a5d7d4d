/*
 * Base for view DAOs whose query comes from GetCheckedQueryString. GetMainQueryString is sealed,
 * so AbstractViewDAO.GetList always wraps that query with its search filters.
 */
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    /// <summary>
    /// Представление, запрос к которому строит GetCheckedQueryString наследника.
    /// </summary>
    public abstract class AbstractViewSelectedItemsDAO<T> : AbstractViewDAO<T>
    {
        protected AbstractViewSelectedItemsDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        /// <summary>
        /// Must return a complete SELECT, because GetList nests it as a subquery aliased q.
        /// </summary>
        protected abstract string GetCheckedQueryString(BaseQueryParam param);

        protected sealed override string GetMainQueryString(BaseQueryParam param)
        {
            return GetCheckedQueryString(param);
        }
    }
}
