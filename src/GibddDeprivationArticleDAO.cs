/*
 * Reads the article rows attached to one licence deprivation record; GetByGibddDeprivationId
 * returns every row whose GibddDeprivation_Id equals the given id, or an empty list.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Linq;

namespace IS.DaldeNia.DAL.Stealing
{
    public class GibddDeprivationArticleDAO : AbstractDAO<GibddDeprivationArticle>
    {
        public GibddDeprivationArticleDAO(UnitOfWorkBase context)
            : base(context)
        { }

        public List<GibddDeprivationArticle> GetByGibddDeprivationId(long gibddDeprivationId)
        {
            return DbSetView.Where(x => x.GibddDeprivation_Id == gibddDeprivationId).ToList();
        }
    }
}
