using System;
using System.Reflection;
using System.Threading;
using Client.Game;
using Client.MainMenu;
using Client.Network.Lobby;
using Client.PushNotifications;
using Client.UI;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests.Jobs {
	// What Unity and the phone deliver: taps, application messages, the network, notifications, the editor setting.
	public class HostJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public HostJobsTests(BootedGame game) {
			this.game = game;
		}

		static void RunUntil(Func<bool> done, int frames = 300) {
			for (int i = 0; i < frames && !done(); i++)
				EngineHost.RunFrame();
			Assert.True(done());
		}

		static object Field(object owner, string name) =>
			owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

		static bool Exists(string name) => Array.Exists(Object.FindObjectsOfType<Transform>(), t => t.name == name);

		[Fact]
		public void ATapWhoseHandlerThrowsShowsTheErrorWindowAndPlayGoesOn() {
			var button = new GameObject("ThrowingButton").AddComponent<Button>();
			button.onClick.AddListener(() => throw new InvalidOperationException("handler"));
			Boot.Program.Tap("ThrowingButton");
			EngineHost.RunFrame();
			Assert.True(ErrorWindow.Enabled);

			Boot.Program.Tap("ErrorWindow(Clone)/Window/Button");
			EngineHost.RunFrame();
			Assert.False(ErrorWindow.Enabled);
			Object.Destroy(button.gameObject);
		}

		[Fact]
		public void APauseSchedulesTheNotificationsAndATapOnOneOpensItsScreen() {
			EngineHost.Pause(true);
			Assert.True(Object.FindObjectOfType<NotificationsManager>().Click(2));
			EngineHost.Pause(false);
			// Back in focus, Main asks the lobby for the server version again.
			Assert.False(LobbyNetworkManager.ServerStateIsValid);

			var menu = Field(Object.FindObjectOfType<Main>(), "mainMenuManager");
			RunUntil(() => (bool)Field(Field(menu, "levelsMapWindow"), "enabled"));
		}

		[Fact]
		public void ANetworkDropShowsTheReconnectWindowAndTheLobbyReconnectsWhenItIsBack() {
			GS.Instance.NetworkDown = true;
			// Past the watchdog's stop of all connections (10 s) and its final message (30 s).
			EngineHost.RunFrames(1000);
			Assert.Equal(LobbyNetworkStatus.Disconnected, game.Lobby.NetworkStatus);
			Assert.True(Exists("ReconnectButton"));

			GS.Instance.NetworkDown = false;
			RunUntil(() => !Exists("LobbyConnectionCanvas(Clone)"), 400);
			Assert.Equal(LobbyNetworkStatus.Connected, game.Lobby.NetworkStatus);
		}

		[Fact]
		public void InTheEditorKeyBStartsTheBalanceTest() {
			Environment.SetEnvironmentVariable("CLIENT_EDITOR", "1");
			Input.SetKey(KeyCode.B, true);
			EngineHost.RunFrame();
			Input.SetKey(KeyCode.B, false);
			Environment.SetEnvironmentVariable("CLIENT_EDITOR", null);
			RunUntil(() => Main.CurrentState == Main.State.Game);

			Main.LoadMainMenu(false, false);
			RunUntil(() => Main.CurrentState == Main.State.MainMenu);
		}
	}

	public class HostMatchJobsTests : IClassFixture<BootedGame> {
		public HostMatchJobsTests(BootedGame game) {
		}

		[Fact]
		public void AHeldKeyAndTheJoystickReachTheLocalAvatarInAMatch() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			for (int i = 0; i < 450 && Main.CurrentState != Main.State.Game; i++) {
				Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			var match = (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<Main>());
			for (int i = 0; i < 1500 && match.AvatarManager.LocalAvatar == null; i++)
				EngineHost.RunFrame();

			Input.SetKey(KeyCode.Space, true);
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area@100,0", true);
			EngineHost.RunFrame();
			Assert.Equal(Buttons.Fire, match.AvatarManager.LocalAvatar.Buttons);
			Assert.Equal(1f, match.HUD.moveJoystick.Horizontal);
			Input.SetKey(KeyCode.Space, false);
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area", false);
		}
	}
}
