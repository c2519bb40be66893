/*
 * Drives the booted game through host-side events (a pause and resume, a network outage, an editor
 * key press) and checks how the menu, lobby and scene react. Each test advances frames through
 * EngineHost and waits on conditions with RunUntil, and the one BootedGame instance is shared by
 * every test in the class.
 */
using System;
using System.Reflection;
using Client.Network.Lobby;
using Client.MainMenu;
using Client.PushNotifications;
using GameSparks.Core;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;
using Object = UnityEngine.Object;

namespace Client.Tests.Jobs {
	// What Unity and the phone deliver: application messages, the network, notifications, the editor setting.
	public class HostJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public HostJobsTests(BootedGame game) {
			this.game = game;
		}

		/// <summary>
		/// Reads a non-public instance field by name on the owner's runtime type; an unknown name
		/// gives a null FieldInfo, so GetValue throws.
		/// </summary>
		static object Field(object owner, string name) =>
			owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

		/// <summary>
		/// Matches by exact name only, and FindObjectsOfType skips inactive objects, so a hidden
		/// object counts as absent.
		/// </summary>
		static bool Exists(string name) => Array.Exists(Object.FindObjectsOfType<Transform>(), t => t.name == name);

		[Fact]
		public void APauseSchedulesTheNotificationsAndATapOnOneOpensItsScreen() {
			EngineHost.Pause(true);
			Assert.True(Object.FindObjectOfType<NotificationsManager>().Click(2));
			EngineHost.Pause(false);
			// Back in focus, Main asks the lobby for the server version again.
			Assert.False(LobbyNetworkManager.ServerStateIsValid);

			// Waits for the levels map window opened by the notification tap, reading its private
			// enabled field.
			RunUntil(() => (bool)Field(Field(Menu, "levelsMapWindow"), "enabled"));
		}

		[Fact]
		public void ANetworkDropShowsTheReconnectWindowAndTheLobbyReconnectsWhenItIsBack() {
			GS.Instance.NetworkDown = true;
			// Past the watchdog's stop of all connections (10 s) and its final message (30 s).
			EngineHost.RunFrames(1000);
			Assert.Equal(LobbyNetworkStatus.Disconnected, game.Lobby.NetworkStatus);
			Assert.True(Exists("ReconnectButton"));

			GS.Instance.NetworkDown = false;
			RunUntil(() => !Exists("LobbyConnectionCanvas(Clone)"));
			Assert.Equal(LobbyNetworkStatus.Connected, game.Lobby.NetworkStatus);
		}

		[Fact]
		public void InTheEditorKeyBStartsTheBalanceTest() {
			// The variable and the held key last one frame only, so later frames and tests see
			// neither.
			Environment.SetEnvironmentVariable("CLIENT_EDITOR", "1");
			Input.SetKey(KeyCode.B, true);
			EngineHost.RunFrame();
			Input.SetKey(KeyCode.B, false);
			Environment.SetEnvironmentVariable("CLIENT_EDITOR", null);
			RunUntil(() => Main.CurrentState == Main.State.Game);

			// Returns to the main menu so the other tests on this shared game start from the menu.
			Main.LoadMainMenu(false, false);
			RunUntil(() => Main.CurrentState == Main.State.MainMenu);
		}
	}
}
