/*
 * Deregistration operation; Car_Id ties it to Car.CarDeregistrationOperation.
 */
namespace IS.DaldeNia.Core.Data
{
    public class CarDeregistrationOperation
    {
        public long Id { get; set; }
        public long? Car_Id { get; set; }
    }
}
