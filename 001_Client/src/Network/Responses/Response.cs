namespace Client.Network.Responses
{
    /// <summary>
    /// Base of the lobby replies: error holds the server's error text, null when the request
    /// succeeded.
    /// </summary>
    public class Response
    {
        public string error;

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(error); }
        }
    }
}
