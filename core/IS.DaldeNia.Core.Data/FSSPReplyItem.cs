/*
 * Reply to one FSSP request item, linked by FSSPRequestItem_Id and to a required Person_Id.
 */
namespace IS.DaldeNia.Core.Data
{
    public class FSSPReplyItem
    {
        public long Id { get; set; }
        public long? FSSPRequestItem_Id { get; set; }
        public virtual FSSPRequestItem FSSPRequestItem { get; set; }
        public long Person_Id { get; set; }
    }
}
