namespace Client.Network.Responses
{
    /// <summary>
    /// Result of a sign-in; it carries no fields beyond Response.
    /// </summary>
    public class LoginResponse : Response
    {
    }
}
