namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// Reply to equipping a customization item; it carries no fields beyond Response.
    /// </summary>
    public class SetCharCustomizationItemResponse : Response
    {
    }
}
