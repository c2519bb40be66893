namespace Client.Network.Responses
{
    /// <summary>
    /// Reply to a change of the passive skill slots; it carries no fields beyond Response.
    /// </summary>
    public class SkillResponse : Response
    {
    }
}
