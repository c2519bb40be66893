// Stand-in for Unity Ads (UnityEngine.Advertisements.ShowResult): how a show ended; not Unity's code.
namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Skipped,
		Finished
	}
}
