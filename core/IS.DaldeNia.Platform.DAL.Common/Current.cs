using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Текущий пользователь: его инспекция. Задается приложением при входе.
    /// </summary>
    public static class Current
    {
        public static Inspectorate Inspectorate { get; set; }

        public static long? Inspectorate_Id
        {
            get { return Inspectorate == null ? (long?)null : Inspectorate.Id; }
        }
    }
}
