/*
 * FSSP request whose items refer back through FSSPRequestItem.FSSPRequest_Id.
 */
using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    public class FSSPRequest
    {
        public long Id { get; set; }
        public virtual ICollection<FSSPRequestItem> FSSPRequestItem { get; set; }
    }
}
