// Stand-in for the Unity engine (UnityEngine.Social): the active social platform (a sign-in plugin may set its own) and its local user; not Unity's code.
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
	public static class Social {
		public static ISocialPlatform Active { get; set; } = new Local();
		public static ILocalUser localUser => Active.localUser;
	}
}
