// Stand-in for the Google Play Games plugin (GooglePlayGames.BasicApi.PlayGamesClientConfiguration and its Builder): the sign-in settings; not Google's code.
namespace GooglePlayGames.BasicApi {
	public class PlayGamesClientConfiguration {
		internal bool RequestsServerAuthCode { get; private set; }

		private PlayGamesClientConfiguration() {
		}

		public class Builder {
			private readonly PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();

			public Builder RequestServerAuthCode(bool forceRefresh) {
				configuration.RequestsServerAuthCode = true;
				return this;
			}

			public PlayGamesClientConfiguration Build() {
				return configuration;
			}
		}
	}
}
