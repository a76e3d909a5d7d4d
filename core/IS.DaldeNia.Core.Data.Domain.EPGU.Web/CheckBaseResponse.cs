namespace IS.DaldeNia.Core.Data.Domain.EPGU.Web
{
    /// <summary>
    /// Ответ проверки для ЕПГУ: найденная запись, сообщение и статус.
    /// </summary>
    public class CheckBaseResponse
    {
        public CheckBaseResponse(long? id, string message, Status status)
        {
            Id = id;
            Message = message;
            Status = status;
        }

        public long? Id { get; private set; }
        public string Message { get; private set; }
        public Status Status { get; private set; }
    }
}
