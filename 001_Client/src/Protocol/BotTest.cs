namespace Client.Protocol
{
	/// <summary>
	/// A test-bot request; MultiplayerGameManager.RequestTestBot takes it and sends nothing yet.
	/// </summary>
	public class BotTest
	{
	}
}
