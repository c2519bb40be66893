// Stand-in for the GameSparks real-time SDK (GameSparks.RT.GameSparksRT): holds the delivery intents of real-time packets; not GameSparks' code.
namespace GameSparks.RT {
	public static class GameSparksRT {
		// In the order of the game's PacketDeliveryIntent (Reliable, Unreliable, UnreliableSequenced).
		public enum DeliveryIntent {
			RELIABLE,
			UNRELIABLE,
			UNRELIABLE_SEQUENCED
		}
	}
}
