namespace Client.Network.Lobby
{
}
