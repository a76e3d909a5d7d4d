namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// Типы фильтра таблицы; любой другой тип - поиск по вхождению.
    /// </summary>
    public static class TypeTableFilterConsts
    {
        public const string EQUALS = "EQUALS";
    }
}
