// Stand-in for the GameSparks real-time SDK (GameSparks.RT.RTVector): up to four float components, each possibly absent; not GameSparks' code.
namespace GameSparks.RT {
	public struct RTVector {
		public float? x;
		public float? y;
		public float? z;
		public float? w;
	}
}
