// The start. Unity would load the boot scene and run its behaviours; this program does that host's part and no more:
// it sets what the boot scene would, creates the boot objects with the components they need, and runs frames,
// printing each state Main passes through. The player's taps, as the host's input delivers them, may follow the frame count:
// each "frame:path" taps the active button at that hierarchy path (e.g. 60:MainCanvas/ButtonsGroup/Buttons/WorldMap) at that frame, if a raycast reaches it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
			var taps = new List<(int frame, string path)>();
			for (int i = 1; i < args.Length; i++) {
				int colon = args[i].IndexOf(':');
				taps.Add((int.Parse(args[i].Substring(0, colon)), args[i].Substring(colon + 1)));
			}

			LoadBootScene();

			// Frames come at the player's pace (the game times trips and timers by the clock as well as by frames).
			var clock = Stopwatch.StartNew();
			string state = null;
			for (int frame = 1; frame <= frames; frame++) {
				int wait = (int)(frame * EngineHost.FrameStep * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0) Thread.Sleep(wait);
				foreach (var tap in taps) {
					if (tap.frame == frame) Tap(tap.path);
				}
				EngineHost.RunFrame();
				string now = Client.Main.CurrentState.ToString();
				if (now != state) {
					Console.WriteLine("frame " + frame + ": Main." + now);
					state = now;
				}
			}
			return 0;
		}

		// The boot scene, as Unity would load it (the tests load it the same way).
		public static void LoadBootScene() {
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
			boot.AddComponent<NotificationsManager>();
			boot.AddComponent<PushNotifications>();
			boot.AddComponent<GameSparksRTUnity>();
			boot.AddComponent<GameSparksInitializer>();
			boot.SetActive(true);
		}

		// A tap on a button: the click the event system would send it.
		public static void Tap(string path) {
			foreach (Button button in Object.FindObjectsOfType<Button>()) {
				if (PathOf(button.transform) == path && TakesRaycasts(button.transform)) {
					Console.WriteLine("tap " + path);
					button.OnPointerClick(new PointerEventData(EventSystem.current));
					return;
				}
			}
			Console.WriteLine("tap " + path + ": no active button there");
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

		static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}
}
