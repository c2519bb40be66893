using System;
using Client.Network.Lobby;
using Client.Tests.Jobs;
using GameSparks.Api.Requests;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Lobby {
	// The lobby's rules as the menu's jobs reach them, through the booted game's ILobbyNetwork.
	public class LobbyRulesTests : IClassFixture<BootedGame> {
		readonly ILobbyNetwork lobby;

		public LobbyRulesTests(BootedGame game) {
			lobby = game.Lobby;
		}

		[Fact]
		public void AClientOfAnotherVersionIsToldToUpdate() {
			Assert.Equal(Application.version, lobby.ServerVersion);
			string opened = null;
			Application.LogCallback onLog = (message, stackTrace, type) => opened = message.StartsWith("Application.OpenURL") ? message : opened;
			Environment.SetEnvironmentVariable("CLIENT_APP_VERSION", "1.0.1");
			Application.logMessageReceived += onLog;
			try {
				// The window first opens while the server's version is not known yet, as at a start; the update's screen then shows its additional info.
				typeof(GameSparksInitializer).GetProperty("ServerVersion").SetValue(lobby, null);
				typeof(Client.MainMenu.LobbyNetworkManager).GetProperty("ServerStateIsValid").SetValue(null, false);
				EngineHost.RunFrame();
				Menu.lobbyNetworkManager.UpdateServerVersion();
				EngineHost.RunFrames(10);
				Assert.True(GameObject.Find("LobbyConnectionCanvas(Clone)").transform.Find("AdditionalInfoObj").gameObject.activeSelf);
				Boot.Program.Tap("LobbyConnectionCanvas(Clone)/Window/Border/ReconnectButton");
				Assert.StartsWith("Application.OpenURL: market://", opened);
			} finally {
				Application.logMessageReceived -= onLog;
				Environment.SetEnvironmentVariable("CLIENT_APP_VERSION", null);
			}
		}
	}

	// A session ended by the server leaves the game inactive for good: its own boot.
	public class SessionEndTests : IClassFixture<BootedGame> {
		[Fact]
		public void SigningInOnAnotherDeviceEndsThisSession() {
			new DeviceAuthenticationRequest().SetDeviceId("another-device").Send(null);
			EngineHost.RunFrames(3);
			Assert.Equal(Main.State.Inactive, Main.CurrentState);
		}
	}
}
