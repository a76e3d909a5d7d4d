/*
 * Backs the licence-deprivation register list with the vwGibddDeprivation view, ordered by
 * InspectorateCode and logged under the GibddDeprivation report name, and deletes a record
 * together with its articles.
 */
using IS.DaldeNia.Core.Data.Domain.Stealing.Views;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;
using Taltator = IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Stealing
{
    /// <summary>
    /// представление списка лишений ВУ
    /// </summary>
    public class GibddDeprivationViewDAO : AbstractRegisterDAO<GibddDeprivationView>
    {
        public GibddDeprivationViewDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override string registerName
        {
            get { return LogReportConsts.GibddDeprivation; }
        }

        protected override string viewName
        {
            get { return "vwGibddDeprivation"; }
        }

        protected override string orderBy
        {
            get { return "InspectorateCode"; }
        }

        /// <summary>
        /// Article rows point at the deprivation through GibddDeprivation_Id, so each is handed to
        /// articleDAO.Delete before the parent is removed; both DAOs share _unitOfWork, and
        /// GibddDeprivationDAO.DeleteAndCommit runs last.
        /// </summary>
        public override void DeleteAndCommit(long id)
        {
            GibddDeprivationArticleDAO articleDAO = new GibddDeprivationArticleDAO(_unitOfWork);
            var articles = articleDAO.GetByGibddDeprivationId(id);
            foreach (var item in articles)
            {
                articleDAO.Delete(item);
            }

            GibddDeprivationDAO dao = new GibddDeprivationDAO(_unitOfWork);
            dao.DeleteAndCommit(id);
        }
    }
}
