namespace Client.Network.Responses
{
    /// <summary>
    /// Reply to opening a chest slot; status tells why the server refused.
    /// </summary>
    public class OpenChestResponse : Response
    {
        public enum Status
        {
            Success,
            NotEnoughGold,
            ConcurrentAccessError,
            UnknownError
        }

        public Status status;
    }
}
