using Client.Network.Lobby;
using UnityEngine;

namespace Client.MainMenu
{
	/// <summary>
	/// Signs the device in as a guest once the lobby is connected and the player is not
	/// authorized yet.
	/// </summary>
	public class Authorization
	{
		readonly MainMenuManager mainMenuManager;
		const float retryTimeout = 5f;
		bool loginInProgress;
		float nextLoginTime;

		/// <summary>
		/// Cleared while the lobby switches the account, so no sign-in runs in between.
		/// </summary>
		public static bool enabled = true;

		internal Authorization(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;
		}

		internal void Update()
		{
			var lobbyNetwork = mainMenuManager.lobbyNetwork;
			if (!enabled || loginInProgress || lobbyNetwork.IsAuthorized || Time.time < nextLoginTime ||
			    lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected)
				return;

			loginInProgress = true;
			lobbyNetwork.LoginGuest(response =>
			{
				// A sign-in that didn't authorize the player is tried again after the pause.
				loginInProgress = false;
				nextLoginTime = Time.time + retryTimeout;
			});
		}
	}
}
