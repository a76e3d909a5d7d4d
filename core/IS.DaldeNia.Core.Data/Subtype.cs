/*
 * Special-document subtype with a name, an optional code and a required document-type key.
 */
namespace IS.DaldeNia.Core.Data
{
    public class Subtype
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int? Code { get; set; }
        public long SpecialDocumentType_Id { get; set; }
    }
}
