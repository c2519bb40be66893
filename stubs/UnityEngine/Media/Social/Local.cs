// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.Local): the platform Social starts with, holding one local player; not Unity's code.
namespace UnityEngine.SocialPlatforms {
	public class Local : ISocialPlatform {
		sealed class LocalUser : ILocalUser {
			public string userName => "Player";
			public string id => "local";
		}

		public ILocalUser localUser { get; } = new LocalUser();
	}
}
