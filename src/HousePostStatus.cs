/*
 * Immutable outcome of a site operation: the constructor carries a flag and message, while Create
 * adds an url and reference id with an empty message, which Program prints on success.
 */
namespace HouseClient
{
    public class HousePostStatus
    {
        public HousePostStatus(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; private set; }
        public string Message { get; private set; }
        public string Url { get; private set; }
        public string RefId { get; private set; }

        public static HousePostStatus Create(bool success, string url, string refId)
        {
            HousePostStatus status = new HousePostStatus(success, string.Empty);
            status.Url = url;
            status.RefId = refId;
            return status;
        }
    }
}
