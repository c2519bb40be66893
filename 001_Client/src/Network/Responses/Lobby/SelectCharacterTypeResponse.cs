/*
 * Empty lobby response type for selecting a character type.
 */
namespace Client.Network.Responses.Lobby
{
    public class SelectCharacterTypeResponse : Response
    {
    }
}
