// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.ILocalUser): the player signed in on this device; not Unity's code.
namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser : IUserProfile {
	}
}
