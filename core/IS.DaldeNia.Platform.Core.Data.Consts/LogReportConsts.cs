namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// Имена источников данных для журнала.
    /// </summary>
    public static class LogReportConsts
    {
        public const string GibddDeprivation = "Лишения ВУ по материалам ГИБДД";
        public const string GuardControl = "Контроль охраны ПК";
    }
}
