using Client.Network.Responses;

namespace Client.Network
{
    /// <summary>
    /// Reply to claiming the last weekly event's reward; it carries no fields beyond Response.
    /// </summary>
    public class GetWeeklyEventRewardResponse : Response
    {
    }
}
