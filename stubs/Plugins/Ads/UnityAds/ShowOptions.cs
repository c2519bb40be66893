// Stand-in for Unity Ads (UnityEngine.Advertisements.ShowOptions): where a show reports its result; not Unity's code.
using System;

namespace UnityEngine.Advertisements {
	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}
}
