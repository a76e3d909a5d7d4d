/*
 * Region entity with a name, stored in RegionSet.
 */
namespace IS.DaldeNia.Core.Data
{
    public class Region
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
