// Stand-in for the Unity engine (UnityEngine.Coroutine): runs an IEnumerator across frames, waiting on what it yields; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Coroutine : YieldInstruction {
		internal enum Phase { Update, FixedUpdate, EndOfFrame }

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		int waitFrame;
		float resumeTime;
		bool running;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			c.stack.Push(routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void Resume(Phase phase) {
			foreach (Coroutine c in Engine.coroutines.ToArray()) {
				if (c.done || c.running) continue;
				if (c.owner.isDestroyed) { c.done = true; continue; }
				if (c.Ready(phase)) c.Step();
			}
		}

		bool Ready(Phase phase) {
			object w = waitingOn;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.FixedUpdate;
			if (phase != Phase.Update) return false;
			if (Time.frameCount <= waitFrame) return false;
			if (w is WaitForSeconds) return Time.time >= resumeTime;
			if (w is Coroutine other) return other.done;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		void Step() {
			running = true;
			try {
				while (!done) {
					IEnumerator top = stack.Peek();
					bool moved;
					try {
						moved = top.MoveNext();
					} catch (Exception e) {
						Debug.LogException(e, owner);
						done = true;
						break;
					}
					if (done) break;
					if (!moved) {
						stack.Pop();
						if (stack.Count == 0) done = true;
						continue;
					}
					object current = top.Current;
					if (current is IEnumerator nested && !(current is Coroutine)) {
						stack.Push(nested);
						continue;
					}
					waitingOn = current;
					waitFrame = Time.frameCount;
					if (current is WaitForSeconds seconds) resumeTime = Time.time + seconds.seconds;
					break;
				}
			} finally {
				running = false;
			}
			if (done) ResumeWaiters();
		}

		// A coroutine waiting on this one goes on in the same frame, as in Unity.
		void ResumeWaiters() {
			foreach (Coroutine c in Engine.coroutines.ToArray()) {
				if (c.waitingOn == this && !c.done && !c.running) {
					c.waitingOn = null;
					c.Step();
				}
			}
		}
	}
}
