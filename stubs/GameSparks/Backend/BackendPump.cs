// Stand-in for the GameSparks SDK's Unity driver: a hidden DontDestroyOnLoad behaviour whose Update runs the in-process lobby
// backend's timers and hands out its answers and messages on the main thread, once a frame; not GameSparks' code.
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Backend {
	public class BackendPump : MonoBehaviour {
		void Update() {
			LobbyBackend.Update();
			GSInstance.Current.Update();
		}
	}
}
