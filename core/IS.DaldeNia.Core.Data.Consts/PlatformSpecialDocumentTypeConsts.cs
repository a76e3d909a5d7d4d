namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Типы спецпродукции (Subtype.SpecialDocumentType_Id); тип 2 - талон.
    /// </summary>
    public static class PlatformSpecialDocumentTypeConsts
    {
        public const long Psm = 1;
        public const long Svr = 3;
        public const long Grz = 4;
    }
}
