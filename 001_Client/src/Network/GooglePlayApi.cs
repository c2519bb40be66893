namespace Client.Network {
	/// <summary>
	/// Holds the Google Play sign-in service the lobby created at start; Main waits for it before
	/// leaving Init.
	/// </summary>
	public static class GooglePlayApi {
		private static IGooglePlayService service;

		public static bool IsInit {
			get { return service != null; }
		}

		public static void Init(IGooglePlayService googlePlayService) {
			service = googlePlayService;
		}
	}
}
