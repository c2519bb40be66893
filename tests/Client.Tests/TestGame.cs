using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client.Game;
using Client.MainMenu;
using Client.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests {
	// What the tests share: frames until the game reaches a state, the managers Main holds, the menu's controls, a match joined from the world map.
	static class TestGame {
		// Frames until done (at most the count given); at the player's real pace where the game times by the clock too (the world map's trips).
		internal static void RunUntil(Func<bool> done, bool atPace = false, int frames = 900) {
			for (int i = 0; i < frames && !done(); i++) {
				if (atPace) Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			Assert.True(done());
		}

		static object OfMain(string field) =>
			typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<Main>());

		internal static MainMenuManager Menu => (MainMenuManager)OfMain("mainMenuManager");

		internal static GameManager Match => (GameManager)OfMain("gameManager");

		// The world map's button, then the match it finds, loaded and a second on: a drop from the plane then lands by the chest.
		// Or, dropped, frames until the plane drops the player at the end of its way.
		internal static MultiplayerGameManager JoinFromWorldMap(bool dropped = false) {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			RunUntil(() => Main.CurrentState == Main.State.Game, true);
			EngineHost.RunFrames(30);
			var gm = (MultiplayerGameManager)Match;
			RunUntil(() => !dropped || gm.InitComplete && gm.AvatarManager.LocalAvatar != null);
			return gm;
		}

		// The texts a HUD messenger shows.
		internal static string[] Shown(string messenger) =>
			GameObject.Find("HUD(Clone)/" + messenger + "(Clone)/Content").GetComponentsInChildren<ITextMeshProUGUIAdapter>(true).Select(t => t.Text).ToArray();

		internal static Transform At(string path) => GameObject.Find("MainCanvas").transform.Find(path);

		internal static string Text(string path) => At(path).GetComponent<ITextMeshProUGUIAdapter>().Text;

		// A tap on the menu's control at path, or a press and release for a PointerDownButton (it acts on the press); then a frame.
		internal static void Tap(string path, bool press = false) {
			if (press) {
				Boot.Program.Press("MainCanvas/" + path, true);
				Boot.Program.Press("MainCanvas/" + path, false);
			} else {
				Boot.Program.Tap("MainCanvas/" + path);
			}
			EngineHost.RunFrame();
		}
	}
}
