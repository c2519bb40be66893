// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.IUserProfile): a player's name and id on a social platform; not Unity's code.
namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string userName { get; }
		string id { get; }
	}
}
