/*
 * Row of vwCar that CarViewDAO.GetByCarId reads through raw SQL, with columns matched to these
 * properties by name. The plate appears both as whole strings and in parts. PSM and SVR each have
 * a current and a discarded series and number. The example program passes such rows to
 * StealingHelper.CheckStealing and StealingDAO.GetStealingByCarView.
 */
namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Строка представления vwCar.
    /// </summary>
    public class CarView
    {
        public long? Car_Id { get; set; }
        public string Mark { get; set; }
        public string CarName { get; set; }
        public string PersonName { get; set; }
        public string VIN { get; set; }
        public string IssuedGrz { get; set; }
        public string GrzSerieNumber { get; set; }
        public string GrzSerie { get; set; }
        public int? GrzNumber { get; set; }
        public int? GrzRegion { get; set; }
        public string EngineNumber { get; set; }
        public string WorkNumber { get; set; }
        public string TransmissionNumber { get; set; }
        public string MainAxleNumber { get; set; }
        public string OtherAxleNumbers { get; set; }
        public string PsmSerie { get; set; }
        public int? PsmNumber { get; set; }
        public string DiscardPsmSerie { get; set; }
        public int? DiscardPsmNumber { get; set; }
        public string SvrSerie { get; set; }
        public int? SvrNumber { get; set; }
        public string DiscardSvrSerie { get; set; }
        public int? DiscardSvrNumber { get; set; }
    }
}
