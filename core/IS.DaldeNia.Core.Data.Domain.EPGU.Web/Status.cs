/*
 * The two outcomes an EPGU check reports through CheckBaseResponse.Status.
 */
namespace IS.DaldeNia.Core.Data.Domain.EPGU.Web
{
    public enum Status
    {
        Подтвержден,
        НеПодтвержден
    }
}
