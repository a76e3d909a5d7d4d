/*
 * Inspector entity with a name, stored in InspectorSet.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    public class Inspector
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
