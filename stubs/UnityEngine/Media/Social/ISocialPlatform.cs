// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.ISocialPlatform): a social platform, as Social.Active; not Unity's code.
namespace UnityEngine.SocialPlatforms {
	public interface ISocialPlatform {
		ILocalUser localUser { get; }
	}
}
