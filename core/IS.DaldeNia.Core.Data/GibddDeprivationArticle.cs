/*
 * One article of a deprivation, joined by GibddDeprivation_Id.
 */
namespace IS.DaldeNia.Core.Data
{
    public class GibddDeprivationArticle
    {
        public long Id { get; set; }
        public long? GibddDeprivation_Id { get; set; }
        public string Article { get; set; }
    }
}
