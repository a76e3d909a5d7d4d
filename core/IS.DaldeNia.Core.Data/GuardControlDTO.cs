/*
 * Id and name of a guard-control entry, without its other fields.
 */
namespace IS.DaldeNia.Core.Data
{
    public class GuardControlDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
