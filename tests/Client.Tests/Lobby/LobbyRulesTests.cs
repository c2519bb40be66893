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
				Menu.lobbyNetworkManager.UpdateServerVersion();
				EngineHost.RunFrames(10);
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
