// Stand-in for the Unity engine (UnityEngine.WaitUntil): a coroutine waits until the predicate is true; not Unity's code.
using System;

namespace UnityEngine {
	public sealed class WaitUntil : CustomYieldInstruction {
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) {
			this.predicate = predicate;
		}

		public override bool keepWaiting => !predicate();
	}
}
