namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// The server's check of a Google Play purchase receipt.
    /// </summary>
    public class ReceiveGoogleProductResponse : Response
    {
        /// <summary>
        /// The server answers verificationError with one of these codes.
        /// </summary>
        public enum VerificationResult
        {
            VERIFICATION_SUCCESS = 0
        }

        public VerificationResult verificationResult;
    }
}
