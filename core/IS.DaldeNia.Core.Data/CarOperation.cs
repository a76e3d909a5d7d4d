/*
 * Plate and aggregate numbers of a car operation; unlike CarView, the plate is split into series,
 * number and code, and the class is not a registered entity.
 */
namespace IS.DaldeNia.Core.Data
{
    public class CarOperation
    {
        public string GrzSerie { get; set; }
        public int? GrzNumber { get; set; }
        public int? GrzCode { get; set; }
        public string EngineNumber { get; set; }
        public string WorkNumber { get; set; }
        public string TransmissionNumber { get; set; }
        public string MainAxleNumber { get; set; }
        public string OtherAxleNumbers { get; set; }
    }
}
