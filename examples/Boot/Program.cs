// The start. Unity would load the boot scene and run its behaviours; this program does that host's part and no more:
// it sets what the boot scene would, creates the boot objects with the components they need, and runs frames,
// printing each state Main passes through. What the player and the phone do follows the frame count, each at a frame "F:..."
// or over a span of frames "F1-F2:...":
//   F:path                  taps the active button at that hierarchy path (e.g. 60:MainCanvas/ButtonsGroup/Buttons/WorldMap), if a raycast reaches it;
//                           Name[n] in a path is the n-th (from 0) of the siblings named Name;
//   F1-F2:key=K             holds key K (a KeyCode name, e.g. Space, B, Mouse0) from F1 to F2; at one frame, presses it once;
//   F1-F2:axis=NAME,V       sets input axis NAME (Horizontal, Vertical) to V;
//   F1-F2:press=path@X,Y    holds the control at path with the pointer at screen position X,Y (e.g. the move joystick's area);
//   F1-F2:pause             the player leaves the app (paused: no frame runs) and comes back after F2;
//   F1-F2:offline           the phone's network is down;
//   F:notification=ID       the player taps the game's notification of that id (resuming the app if paused);
//   0:launch=SCREEN         the app is launched from a notification that names that menu screen.
// The app quits after the last frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Client.MonoBehaviours;
using Client.PushNotifications;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Boot {
	public static class Program {
		static int Main(string[] args) {
			int frames = args.Length > 0 ? int.Parse(args[0]) : 900;
			var inputs = new List<(int from, int to, string what)>();
			for (int i = 1; i < args.Length; i++) {
				int colon = args[i].IndexOf(':');
				string[] span = args[i].Substring(0, colon).Split('-');
				inputs.Add((int.Parse(span[0]), int.Parse(span[span.Length - 1]), args[i].Substring(colon + 1)));
			}

			var launch = inputs.Find(input => input.what.StartsWith("launch="));
			LoadBootScene(launch.what == null ? null : new Dictionary<string, string> { { UserDataKeys.InitialScreen.ToString(), launch.what.Substring(7) } });

			// Frames come at the player's pace (the game times trips and timers by the clock as well as by frames).
			var clock = Stopwatch.StartNew();
			string state = null;
			for (int frame = 1; frame <= frames; frame++) {
				int wait = (int)(frame * EngineHost.FrameStep * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0) Thread.Sleep(wait);
				foreach (var input in inputs) {
					if (input.from == frame) Act(input.what, true);
					if (input.to + 1 == frame) Act(input.what, false);
				}
				if (paused) continue;
				EngineHost.RunFrame();
				string now = Client.Main.CurrentState.ToString();
				if (now != state) {
					Console.WriteLine("frame " + frame + ": Main." + now);
					state = now;
				}
			}
			EngineHost.Quit();
			return 0;
		}

		static bool paused;

		// One input at the start (begin) or after the end of its span.
		static void Act(string what, bool begin) {
			int eq = what.IndexOf('=');
			string kind = eq < 0 ? what : what.Substring(0, eq), value = what.Substring(eq + 1);
			switch (kind) {
				case "key":
					Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), value), begin);
					break;
				case "axis":
					string[] axis = value.Split(',');
					Input.SetAxis(axis[0], begin ? float.Parse(axis[1], CultureInfo.InvariantCulture) : 0f);
					break;
				case "press":
					Press(value, begin);
					break;
				case "pause":
					Pause(begin);
					break;
				case "offline":
					Console.WriteLine(begin ? "network down" : "network up");
					GameSparks.Core.GS.Instance.NetworkDown = begin;
					break;
				case "notification":
					if (begin) TapNotification(int.Parse(value));
					break;
				case "launch":
					break;
				default:
					if (begin) Tap(what);
					break;
			}
		}

		static void Pause(bool pause) {
			if (paused == pause) return;
			paused = pause;
			Console.WriteLine(pause ? "app paused" : "app resumed");
			EngineHost.Pause(pause);
		}

		// The phone shows the notification; a tap on it brings the app back to the front.
		static void TapNotification(int id) {
			bool found = Object.FindObjectOfType<NotificationsManager>().Click(id);
			Console.WriteLine("notification " + id + (found ? " tapped" : ": none"));
			Pause(false);
		}

		// The boot scene, as Unity would load it (the tests load it the same way).
		// A launch from a notification gives its data.
		public static void LoadBootScene(IDictionary<string, string> launchNotification = null) {
			// The build sets the application id before the boot scene loads.
			Client.Main.ApplicationId = Application.identifier;

			// The boot scene: Settings awakes first, since Main's Awake reads Settings.Instance.
			Object.Instantiate(Resources.Load<Settings>("Settings")).name = "Settings";

			var boot = new GameObject("Main");
			boot.SetActive(false);
			var main = boot.AddComponent<Client.Main>();
			// The mixer assets the scene links (blank: the repository holds no audio).
			main.masterAudioMixer = Resources.Load<AudioMixer>("Audio/MasterMixer");
			main.musicAudioMixerGroup = Resources.Load<AudioMixerGroup>("Audio/Music");
			main.soundEffectAudioMixerGroup = Resources.Load<AudioMixerGroup>("Audio/SoundEffects");
			var notifications = boot.AddComponent<NotificationsManager>();
			if (launchNotification != null) notifications.Launch(launchNotification);
			boot.AddComponent<PushNotifications>();
			boot.AddComponent<GameSparksRTUnity>();
			boot.AddComponent<GameSparksInitializer>();
			boot.SetActive(true);
		}

		// A tap on a button: the click the event system would send it. As Unity's event system, it logs an exception a handler throws, and play goes on.
		public static void Tap(string path) {
			Button button = Find<Button>(path);
			if (button == null) return;
			Console.WriteLine("tap " + path);
			try {
				button.OnPointerClick(new PointerEventData(EventSystem.current));
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
			}
		}

		// A finger held on the control at path (at screen position X,Y if given) or lifted: the press the event system sends it.
		public static void Press(string pathAt, bool down) {
			string[] parts = pathAt.Split('@');
			Selectable control = Find<Selectable>(parts[0]);
			if (control == null) return;
			var data = new PointerEventData(EventSystem.current);
			if (parts.Length > 1) {
				string[] xy = parts[1].Split(',');
				data.position = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
				Input.SetMousePosition(data.position);
			}
			Console.WriteLine((down ? "press " : "release ") + parts[0]);
			if (down) control.OnPointerDown(data); else control.OnPointerUp(data);
		}

		static T Find<T>(string path) where T : Component {
			foreach (T control in Object.FindObjectsOfType<T>()) {
				if (PathOf(control.transform) == path.Replace("[0]", "") && TakesRaycasts(control.transform)) return control;
			}
			Console.WriteLine(path + ": no active " + typeof(T).Name + " there");
			return null;
		}

		// The event system's raycast passes over controls under a CanvasGroup that blocks no raycasts (a hidden view).
		static bool TakesRaycasts(Transform t) {
			for (; t != null; t = t.parent) {
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>()) {
					if (group.enabled && !group.blocksRaycasts) return false;
				}
				if (Array.Exists(t.GetComponents<CanvasGroup>(), group => group.enabled && group.ignoreParentGroups)) return true;
			}
			return true;
		}

		static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name + Nth(t);

		// Among siblings of the same name, the n-th (from 0) is written Name[n] in a path; the first is also plain Name.
		static string Nth(Transform t) {
			int n = 0;
			for (int i = 0; i < t.GetSiblingIndex(); i++) if (t.parent.GetChild(i).name == t.name) n++;
			return n == 0 ? "" : "[" + n + "]";
		}
	}
}
