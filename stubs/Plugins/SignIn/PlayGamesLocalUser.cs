// Stand-in for the Google Play Games plugin (the local user behind PlayGamesPlatform.localUser): the player on this device; not Google's code.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesLocalUser : ILocalUser {
		public string id { get; } = "g00000000000000000001";
		public string userName { get; } = "Player";
		internal bool authenticated;

		internal PlayGamesLocalUser() {
		}
	}
}
