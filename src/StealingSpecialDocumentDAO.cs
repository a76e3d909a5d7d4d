/*
 * Data access for stolen special-document records, built on the shared unit of work: lookups of
 * subtypes and regions, checks that match a document's type, serie and number against the
 * inclusive StartNumber..EndNumber range of records with no DateReturn, and clean-up of records
 * tied to an operation. The car-card methods run the same check for each document number on a
 * CarView and gather the hits. Two checks call SQL functions directly through ExecuteQuery instead
 * of LINQ. The delete and unlink methods save through the shared unit of work themselves, so any
 * other pending changes in that unit are saved with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Stealing.Infrastructure;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using System.Data.Entity;
using IS.DaldeNia.Platform.Core.Data;
using System.Data.SqlClient;
using Platform = IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Consts;

namespace IS.DaldeNia.DAL.Stealing
{
    /// <summary>
    /// Repository for StealingSpecialDocument; every query runs against the unit of work passed to
    /// the constructor.
    /// </summary>
    public class StealingSpecialDocumentDAO : AbstractDAO<StealingSpecialDocument>
    {
        #region  обработка таблицы хищения

        public StealingSpecialDocumentDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        
        /// <summary>
        /// Returns DbSet with Inspectorate and Subtype loaded eagerly, so records read through this
        /// view can use both without further lazy queries.
        /// </summary>
        protected override IQueryable<StealingSpecialDocument> DbSetView
        {
            get
            {
                return DbSet
                    .Include(x => x.Inspectorate)                    
                    .Include(x => x.Subtype);
            }
        }

        public List<Subtype> GetSubtypeList()
        {
            return this._unitOfWork.DbSet<Subtype>().ToList();
        }

        public List<Region> GetRegionList()
        {
            return this._unitOfWork.DbSet<Region>().ToList();
        }

        /// <summary>
        /// SingleOrDefault returns null when no subtype has this name and throws when two or more
        /// share it.
        /// </summary>
        public Subtype GetSubtypeByName(string name)
        {
            return this._unitOfWork.DbSet<Subtype>().Where(x => x.Name == name).SingleOrDefault();
        }

        public Subtype GetSubtypeById(int id)
        {
            return this._unitOfWork.DbSet<Subtype>().Where(x => x.Id == id).SingleOrDefault();
        }

        /// <summary>
        /// Keeps subtypes whose SpecialDocumentType_Id is 2 and whose Code is below 2014, then
        /// returns the one with the highest Code, or null if none pass the filter.
        /// </summary>
        public Subtype GetSubtypeCouponNear()
        {
            return this._unitOfWork.DbSet<Subtype>().Where(x => x.SpecialDocumentType_Id == 2 && x.Code < 2014)
                .OrderByDescending(p => p.Code).FirstOrDefault();
        }

        /// <summary>
        /// Проверка на наличие спец.документа в базе хищений, где DateReturn не задано
        /// </summary>
        public string CheckSpecialDocument(long type_Id, string serie, int? number, int? code)
        {
            // A record matches when the number falls inside its inclusive range, e.g. StartNumber
            // 100 and EndNumber 199 match 150 and 199 but not 200; the Code filter also narrows
            // the match by subtype code. Records with DateReturn set are ignored. A null number
            // never matches, so the method returns null.
            StealingSpecialDocument ssd = DbSet.Include(x => x.Subtype)
                .Where(x => x.Subtype.SpecialDocumentType_Id == type_Id
                && x.Subtype.Code == code
                && x.Serie == serie
                && (number >= x.StartNumber && number <= x.EndNumber) 
                && x.DateReturn == null).FirstOrDefault();

            if (ssd != null)
            {
                // {2:000000} pads the number to six digits (42 becomes "000042"), and the theft
                // date is printed as dd.MM.yyyy.
                return string.Format("Документ \"{0}\" номер {1} {2:000000} обнаружен в базе хищения! Дата хищения {3:dd.MM.yyyy}.", ssd.Subtype.Name, ssd.Serie, number, ssd.DateStealing);
            }

            return null;
        }

        /// <summary>
        /// Проверка на наличие спец.документа в базе хищений, где DateReturn не задано
        /// </summary>
        public string CheckSpecialDocument(long type_id, string serie, int? number)
        {
            // Same range and DateReturn filters as the overload above, but any subtype code of the
            // given type matches.
            StealingSpecialDocument ssd = DbSet.Include(x => x.Subtype)
                .Where(x => x.Subtype.SpecialDocumentType_Id == type_id
                && x.Serie == serie
                && (number >= x.StartNumber && number <= x.EndNumber) 
                && x.DateReturn == null).FirstOrDefault();

            if (ssd != null)
            {
                return string.Format("Документ \"{0}\" номер {1} {2:000000} обнаружен в базе хищения! Дата хищения {3:dd.MM.yyyy}.", ssd.Subtype.Name, ssd.Serie, number, ssd.DateStealing);
            }

            return null;
        }

        /// <summary>
        /// Проверка на наличие спец.документа в базе хищений, где DateReturn не задано
        /// </summary>
        public StealingSpecialDocument CheckAndGetSpecialDocument(long type_Id, string serie, int? number, int? code)
        {
            // Same filter as CheckSpecialDocument with a code, but returns the first matching
            // record itself (with Subtype loaded) instead of a message.
            StealingSpecialDocument ssd = DbSet.Include(x => x.Subtype)
                .Where(x => x.Subtype.SpecialDocumentType_Id == type_Id
                && x.Subtype.Code == code
                && x.Serie == serie
                && (number >= x.StartNumber && number <= x.EndNumber) 
                && x.DateReturn == null).FirstOrDefault();

            return ssd;
        }

        /// <summary>
        /// Проверка на наличие спец.документа в базе хищений, где DateReturn не задано
        /// </summary>
        public StealingSpecialDocument CheckAndGetSpecialDocument(long type_id, string serie, int? number)
        {
            // Without a subtype code, so any subtype of the given type matches.
            StealingSpecialDocument ssd = DbSet.Include(x => x.Subtype)
                .Where(x => x.Subtype.SpecialDocumentType_Id == type_id
                && x.Serie == serie
                && (number >= x.StartNumber && number <= x.EndNumber) 
                && x.DateReturn == null).FirstOrDefault();

            return ssd;
        }


        public StealingSpecialDocument CheckExistSpecialDocument(long id, long type_id, string serie, int? number)
        {
            // Excludes the record with the given id, so a record being edited can test for an
            // active range covering the number without matching itself.
            StealingSpecialDocument ssd = DbSet
                .Where(x => x.Subtype.SpecialDocumentType_Id == type_id
                && x.Serie == serie
                && (number >= x.StartNumber && number <= x.EndNumber) 
                && x.DateReturn == null
                && x.Id != id).FirstOrDefault();

            return ssd;
        }

        public bool IsNewStealing(long subtype_Id, string serie, int startNumber, int endNumber)
        {
            // DbSet.Local holds entities the context already tracks, including ones added but not
            // saved yet, so a duplicate queued in the same unit of work is caught before it
            // reaches the database.
            StealingSpecialDocument ssd = DbSet.Local.FirstOrDefault(x => x.Subtype.Id == subtype_Id
                && x.Serie == serie && x.StartNumber == startNumber && x.EndNumber == endNumber);

            // Second lookup against the database for an already stored record; both lookups
            // require exact equality of subtype, serie, start and end, not overlap.
            StealingSpecialDocument ssd1 = DbSet.Where(x => x.Subtype.Id == subtype_Id
                && x.Serie == serie && x.StartNumber == startNumber && x.EndNumber == endNumber).FirstOrDefault();

            // Returns true only when neither the tracked entities nor the database hold that exact
            // range.
            if (ssd1 == null && ssd == null)
            {
                return true;
            }

            return false;
        }

        public bool IsSubtypeInOperation(long? inspectorate_id, string serie, long? startNumber, long? endNumber, string type)
        {
            // Calls a scalar SQL function; null ids and numbers are passed as DBNull and null
            // strings as empty strings, and FirstOrDefault yields false if no row comes back.
            string sql = @"select [dbo].[IsSubtypeInOperation](@inspectorate_id,@serie,@startNumber,@endNumber,@type)";
            return _unitOfWork.ExecuteQuery<bool>(sql,
                new SqlParameter("@inspectorate_id", (object)inspectorate_id ?? DBNull.Value),
                new SqlParameter("@serie", serie ?? string.Empty),
                new SqlParameter("@startNumber", (object)startNumber ?? DBNull.Value),
                new SqlParameter("@endNumber", (object)endNumber ?? DBNull.Value),
                new SqlParameter("@type", type ?? string.Empty)).FirstOrDefault();
        }

        public List<StealingInRegisterInfo> GetStealingInRegisterInfo(long? inspectorate_id, string serie, long? startNumber, long? endNumber, string type)
        {
            // Same parameter mapping as IsSubtypeInOperation, but reads every row of a
            // table-valued function into StealingInRegisterInfo objects.
            string sql = @"select * FROM [dbo].[GetSubtypeInfoNow](@inspectorate_id,@serie,@startNumber,@endNumber,@type)";
            return _unitOfWork.ExecuteQuery<StealingInRegisterInfo>(sql,
                new SqlParameter("@inspectorate_id", (object)inspectorate_id ?? DBNull.Value),
                new SqlParameter("@serie", serie ?? string.Empty),
                new SqlParameter("@startNumber", (object)startNumber ?? DBNull.Value),
                new SqlParameter("@endNumber", (object)endNumber ?? DBNull.Value),
                new SqlParameter("@type", type ?? string.Empty)).ToList();
        }

        /// <summary>
        /// Проверка находится ли карточка в базе хищения
        /// </summary>
        public List<string> GetStealingByCarView(CarView carView)
        {
            // Five checks are run: discarded PSM and SVR, current PSM and SVR, and the GRZ plate,
            // for which GrzRegion is used as the subtype code.
            string psm = CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, carView.DiscardPsmSerie, carView.DiscardPsmNumber);
            string svr = CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, carView.DiscardSvrSerie, carView.DiscardSvrNumber);
            string newPsm = CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, carView.PsmSerie, carView.PsmNumber);
            string newSvr = CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, carView.SvrSerie, carView.SvrNumber);
            string grz = CheckSpecialDocument(PlatformSpecialDocumentTypeConsts.Grz, carView.GrzSerie, carView.GrzNumber, carView.GrzRegion);

            // Messages are added in the fixed order of the checks and only for hits, so the list
            // is empty when nothing on the card matches.
            List<string> stealing = new List<string>();

            if (psm != null)
            {
                stealing.Add(psm);
            }
            if (svr != null)
            {
                stealing.Add(svr);
            }
            if (newPsm != null)
            {
                stealing.Add(newPsm);
            }
            if (newSvr != null)
            {
                stealing.Add(newSvr);
            }
            if (grz != null)
            {
                stealing.Add(grz);
            }

            return stealing;
        }

        /// <summary>
        /// Проверка находится ли карточка в базе хищения
        /// </summary>
        public List<StealingSpecialDocument> GetStealingSDByCarView(CarView carView)
        {
            // Same five checks as GetStealingByCarView, returning the matched records instead of
            // messages.
            StealingSpecialDocument psm = CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, carView.DiscardPsmSerie, carView.DiscardPsmNumber);
            StealingSpecialDocument svr = CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, carView.DiscardSvrSerie, carView.DiscardSvrNumber);
            StealingSpecialDocument newPsm = CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Psm, carView.PsmSerie, carView.PsmNumber);
            StealingSpecialDocument newSvr = CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Svr, carView.SvrSerie, carView.SvrNumber);
            StealingSpecialDocument grz = CheckAndGetSpecialDocument(PlatformSpecialDocumentTypeConsts.Grz, carView.GrzSerie, carView.GrzNumber, carView.GrzRegion);

            // The list keeps the order of the checks and is empty when nothing on the card
            // matches.
            List<StealingSpecialDocument> stealing = new List<StealingSpecialDocument>();

            if (psm != null)
            {
                stealing.Add(psm);
            }
            if (svr != null)
            {
                stealing.Add(svr);
            }
            if (newPsm != null)
            {
                stealing.Add(newPsm);
            }
            if (newSvr != null)
            {
                stealing.Add(newSvr);
            }
            if (grz != null)
            {
                stealing.Add(grz);
            }

            return stealing;
        }

        /// <summary>
        /// Поиск всех документов для одной операции учета
        /// </summary>
        public List<StealingSpecialDocument> GetProductionForOperation(long operationId)
        {
            // Loads every record linked to the operation with Subtype and Inspectorate, for use by
            // DeleteAndCommit or ClearOperation.
            return DbSet
                .Include(x => x.Subtype)
                .Include(x => x.Inspectorate)
                .Where(x => x.Operation_Id == operationId)
                    .ToList();
        }

        /// <summary>
        /// Удаление и подтверждение операции учета хищений
        /// </summary>
        public void DeleteAndCommit(List<StealingSpecialDocument> production)
        {
            // Each record is passed to the base Delete; nothing reaches the database until the
            // single SaveChanges below.
            foreach (StealingSpecialDocument ssd in production)
            {
                Delete(ssd);
            }

            _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Удаление отменяемой операции
        /// </summary>
        public void ClearOperation(List<StealingSpecialDocument> production)
        {
            // Each record is re-read by Id through the context before Operation_Id is cleared, so
            // the change is made on the tracked entity; ids with no row are skipped. This costs
            // one query per record.
            production.ForEach(x =>
            {
                StealingSpecialDocument ssd = DbSet.FirstOrDefault(z => z.Id == x.Id);
                if (ssd != null) ssd.Operation_Id = null;
            });

            // One save writes all the unlinked records together.
            _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Clears the operation link of a single record without saving; the caller must call
        /// SaveChanges for the change to persist.
        /// </summary>
        void ClearOperationLink(StealingSpecialDocument x)
        {
            StealingSpecialDocument ssd = DbSet.FirstOrDefault(z => z.Id == x.Id);
            if (ssd != null) ssd.Operation_Id = null;
        }

        #endregion
    }
}
