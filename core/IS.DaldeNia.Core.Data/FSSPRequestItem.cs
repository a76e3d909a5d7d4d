/*
 * Item of an FSSP request; FSSPRequest_Id is the key of its FSSPRequest.
 */
namespace IS.DaldeNia.Core.Data
{
    public class FSSPRequestItem
    {
        public long Id { get; set; }
        public long? FSSPRequest_Id { get; set; }
    }
}
