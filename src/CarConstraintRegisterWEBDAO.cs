/*
 * Lists car constraint register rows a page at a time with a checked flag, and finds duplicate
 * constraint records. GetWithPaging builds raw SQL over vwCarConstraintRegister, counts it, then
 * passes the same SQL to StealingSpecialDocumentWebDAO.GetPaging for the page. The duplicate
 * methods work on CarConstraintRegisterSet: one counts copies with a query, the other runs a
 * stored procedure.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.Stealing
{
    public class CarConstraintRegisterWebDAO : CarConstraintRegisterDAO
    {
        public CarConstraintRegisterWebDAO(UnitOfWorkBase context) : base(context)
        {
        }

        public List<CarConstraintRegisterView> GetWithPaging(
            long? inspectorateId, int start, int limit, List<long> selectedItemsId,
            string sortString, string search, out int count)
        {
            var source = string.Empty;
            if (selectedItemsId != null && selectedItemsId.Count > 0)
            {
                // For ids [5, 7] the select gets "cr.Id IN (5,7)", and those two rows come back
                // with IsChecked = 1.
                var listSelectIds = string.Join(",", selectedItemsId);
                source =
                    "SELECT * FROM (SELECT CAST(CASE WHEN cr.Id IN (" + listSelectIds +
                    ") THEN 1 ELSE 0 END as bit) as IsChecked, cr.* from vwCarConstraintRegister cr) crvw WHERE 1 = 1 " +
                    search;
            }
            else
            {
                // Without a selection every row has IsChecked = 0; "WHERE 1 = 1" lets search be
                // empty, or a fragment starting with AND, and still form valid SQL.
                source =
                    "SELECT * FROM (select CAST(0 as bit) as IsChecked, cr.* from vwCarConstraintRegister cr ) crvw  WHERE 1 = 1 " +
                    search;
            }
            // The total covers the whole filtered source before paging, so the caller gets the
            // full row count.
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + source + ") t").First();
            return
                _unitOfWork.ExecuteQuery<CarConstraintRegisterView>(StealingSpecialDocumentWebDAO.GetPaging(source, start, limit, sortString)).
                    ToList();
        }

        public void DeleteDuplicateConstraint(long? inspectorate_Id)
        {
            _unitOfWork.ExecuteCommand("EXEC spDeleteDublConstraint {0}", inspectorate_Id);
        }

        public int GetCountDuplicate(long? inspectorate_Id)
        {  
            // row_number is partitioned by every listed column, so identical records share a group
            // numbered 1, 2, 3; cnt > 1 keeps only the extra copies, so three identical rows count
            // as 2. A null inspectorate id counts across all inspectorates.
            string query = @"select * FROM CarConstraintRegisterSet WHERE ID IN(select  id from   (select row_number() over(partition by OwnerName, OwnerAddress, Mark, CarName, Color, NumberLetter, VIN, WorkNumber, EngineNumber, TransmissionNumber, MainAxleNumber, IssueYear, DateConstraint, PsmSerie, PsmNumber,
PsmIssued, SvrSerie, SvrNumber, SvrIssueDate, SvrIssued, PsmIssueDate, OwnershipDocumentNumber, OwnershipDocumentIssued, OwnershipDocumentIssueDate, GrzNumber, Note,
Inspectorate_Id, CarConstraintType_Id, GrzDateRegistration, DateRemoval, OtherAxleNumber, ReceptFrom order by OwnerName, OwnerAddress, Mark, CarName, Color, NumberLetter, VIN, WorkNumber, EngineNumber, TransmissionNumber, MainAxleNumber, IssueYear, DateConstraint, PsmSerie, PsmNumber,
PsmIssued, SvrSerie, SvrNumber, SvrIssueDate, SvrIssued, PsmIssueDate, OwnershipDocumentNumber, OwnershipDocumentIssued, OwnershipDocumentIssueDate, GrzNumber, Note,
Inspectorate_Id, CarConstraintType_Id, GrzDateRegistration, DateRemoval, OtherAxleNumber, ReceptFrom ) as cnt ,* FROM   CarConstraintRegisterSet  )as tabNumber where tabNumber.cnt > 1 and ({0} IS NULL OR Inspectorate_Id = {0}))";
            // The matching rows are loaded and then counted in memory.
            return _unitOfWork.ExecuteQuery<CarConstraintRegister>(query, inspectorate_Id).ToList().Count();
        }  

        public List<CarConstraintRegister> GetByIdsList(List<long> ids)
        {
            // An empty list gives an empty result.
            return this.DbSetView.Where(x => ids.Contains(x.Id)).ToList();
        }
    }
}
