// Stand-in for the GameSparks real-time SDK (GameSparks.RT.RTPacket): one packet received from the real-time server; not GameSparks' code.
namespace GameSparks.RT {
	public class RTPacket {
		internal RTPacket(int opCode, int sender, RTData data) {
			OpCode = opCode;
			Sender = sender;
			Data = data;
		}

		// The packet kind the sender gave.
		public int OpCode { get; }

		// Peer id of the sender; 0 is the server.
		public int Sender { get; }

		public RTData Data { get; }
	}
}
