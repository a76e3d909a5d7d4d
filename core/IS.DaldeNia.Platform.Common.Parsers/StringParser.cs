namespace IS.DaldeNia.Platform.Common.Parsers
{
    public static class StringParser
    {
        /// <summary>
        /// Номер агрегата, по которому имеет смысл искать: не пустой и не "ОТСУТСТВУЕТ".
        /// </summary>
        public static bool IsAggregateNumber(string number)
        {
            return !string.IsNullOrWhiteSpace(number) && number.Trim().ToUpper() != "ОТСУТСТВУЕТ";
        }
    }
}
