// Stand-in for the Unity engine (UnityEngine.WaitWhile): a coroutine waits while the predicate is true; not Unity's code.
using System;

namespace UnityEngine {
	public sealed class WaitWhile : CustomYieldInstruction {
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) {
			this.predicate = predicate;
		}

		public override bool keepWaiting => predicate();
	}
}
