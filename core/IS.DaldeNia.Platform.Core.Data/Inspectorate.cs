/*
 * Inspectorate entity with an optional numeric code and a name; Current holds the signed-in user's
 * inspectorate.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    public class Inspectorate
    {
        public long Id { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}
