// Stand-in for the GameSparks SDK (GameSparks.Core.GSInstance): the connection to the game's lobby server, here the in-process
// backend; requests wait here and are answered, and the server's messages handed out, on the main thread during a frame; not GameSparks' code.
using System;
using System.Collections.Generic;
using GameSparks.Backend;
using GameSparks.Platforms;
using UnityEngine;

namespace GameSparks.Core {
	public class GSInstance {
		// A request sent while the connection is down is answered with {"error":"timeout"} after this many seconds.
		internal const float RequestTimeout = 10f;

		internal static readonly GSInstance Current = new GSInstance();

		class PendingRequest {
			public GSData request;
			public Action<GSData> onResponse;
			public float sentAt;
		}

		readonly List<PendingRequest> pending = new List<PendingRequest>();
		readonly Queue<Action> deliveries = new Queue<Action>();
		BackendPump pump;
		bool available;
		bool connectWanted = true;

		internal GSInstance() {
		}

		internal PlatformBase Platform { get; private set; } = new DefaultPlatform();

		// Host-facing: the phone's network. While it is down the connection drops and can't come up, no request is answered
		// (each times out) and the real-time session hears nothing; when it is back the connection comes up again, unless closed.
		public bool NetworkDown { get; set; }

		internal bool Available {
			get {
				EnsureStarted();
				return available;
			}
		}

		// Closes the connection; onDone runs on the main thread in the next frame.
		public void ShutDown(Action onDone) {
			Disconnect();
			if (onDone != null) deliveries.Enqueue(onDone);
		}

		internal void Send(GSData request, Action<GSData> onResponse) {
			EnsureStarted();
			pending.Add(new PendingRequest { request = request, onResponse = onResponse, sentAt = Time.unscaledTime });
		}

		// Hands an action (a server message) to the main thread, run in the next frame.
		internal void Post(Action action) {
			EnsureStarted();
			deliveries.Enqueue(action);
		}

		internal void Reconnect() {
			connectWanted = true;
			EnsureStarted();
		}

		internal void Disconnect() {
			connectWanted = false;
			if (!available) return;
			available = false;
			deliveries.Enqueue(() => GS.GameSparksAvailable?.Invoke(false));
		}

		// Drops the session: unanswered requests are forgotten, the credentials cleared, and the connection made anew.
		internal void Reset() {
			pending.Clear();
			Platform.UserId = null;
			Platform.AuthToken = null;
			Disconnect();
			Reconnect();
		}

		// Back to the state before first use (tests).
		internal void Clear() {
			pending.Clear();
			deliveries.Clear();
			available = false;
			connectWanted = true;
			NetworkDown = false;
			Platform = new DefaultPlatform();
			DefaultPlatform.connectAttempts = 0;
		}

		void EnsureStarted() {
			if (pump != null) return;
			var go = new GameObject("GameSparksBackend");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			pump = go.AddComponent<BackendPump>();
		}

		internal void Update() {
			int count = deliveries.Count;
			for (int i = 0; i < count; i++) Run(deliveries.Dequeue());

			if (available && NetworkDown) {
				available = false;
				Run(() => GS.GameSparksAvailable?.Invoke(false));
			}
			if (!available && connectWanted && !NetworkDown) {
				DefaultPlatform.connectAttempts++;
				available = true;
				Run(() => GS.GameSparksAvailable?.Invoke(true));
			}

			var due = pending.ToArray();
			pending.Clear();
			foreach (var call in due) {
				GSData response;
				if (available) {
					response = LobbyBackend.Handle(call.request, Platform);
				} else if (Time.unscaledTime - call.sentAt >= RequestTimeout) {
					response = new GSData();
					response.Set("error", new GSData(new Dictionary<string, object> { { "error", "timeout" } }));
				} else {
					pending.Add(call);
					continue;
				}
				if (response.GetString("authToken") != null) {
					Platform.AuthToken = response.GetString("authToken");
					Platform.UserId = response.GetString("userId");
				}
				if (call.onResponse != null) Run(() => call.onResponse(response));
			}
		}

		void Run(Action action) {
			try {
				action();
			} catch (Exception e) {
				Platform.ReportException(e);
			}
		}
	}
}
