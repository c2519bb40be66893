using Client.Network.Responses;

namespace Client.Network
{
    /// <summary>
    /// Reply to signing up for the next weekly event; it carries no fields beyond Response.
    /// </summary>
    public class WeeklyEventSignUpResponse : Response
    {
    }
}
