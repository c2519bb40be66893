/*
 * Watches the lobby connection each frame and drives a connection-status overlay loaded from a
 * prefab, which can show reconnect progress, an update requirement or a server-stack problem.
 * Update checks reachability first, then validates the server version and stack status, then
 * advances the reconnect and disconnect timers. While connected, the server version is
 * re-requested every five seconds, which clears the shared static validity flag until it is
 * confirmed again. The overlay's widget references exist only between CreateWindow and
 * DestroyWindow. DestroyWindow also resets the timers and the analytics flag.
 */
using System;
using Client.Analytics;
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Client.MainMenu
{
	public class LobbyNetworkManager
	{
		readonly ILobbyNetwork lobbyNetwork;
		/// <summary>
		/// When true, UpdateDisconnect shows the overlay at once instead of after four seconds of
		/// disconnection. It is set after a confirmed valid connection, so a later drop is shown
		/// immediately.
		/// </summary>
		bool disableDelayOnFirstMessage;
		const float resetServerStateTimeout = 5f;
		float nextResetServerStateTime;
		Text stateText;
		GameObject errorCanvasObject;
		GameObject errorWindowObject;
		Text errorWindowText;
		ITextMeshProUGUIAdapter errorWindowText2;
		GameObject buttonObject;

		public static bool enabled = true;

		/// <summary>
		/// Static, so other code can read whether the last check saw a matching client version and,
		/// when Update reached it, a Normal stack status.
		/// </summary>
		public static bool ServerStateIsValid { get; private set; }
		float disconnectTimeElapsed;
		float lastReconnectExecuteTime;
		int reconnectCommandExecute;
		bool reconnectEventSent;
		/// <summary>
		/// Stays true until a valid connection is seen while authorized. Until then,
		/// UpdateDisconnect shows progress only in the small state text, with the window hidden.
		/// </summary>
		bool wasNotAuthorized = true;

		internal LobbyNetworkManager(ILobbyNetwork lobbyNetwork)
		{
			this.lobbyNetwork = lobbyNetwork;
			nextResetServerStateTime = Time.time + resetServerStateTimeout;
		}

		/// <summary>
		/// Requires both an exact, case-sensitive string match with Application.version and a
		/// Normal stack status.
		/// </summary>
		public static bool GetIsServerStatusValid(string serverVersion, StackStatus status)
		{
			return GetIsServerVersionValid(serverVersion) && (status == StackStatus.Normal);
		}

		static bool GetIsServerVersionValid(string serverVersion)
		{
			return Application.version.Equals(serverVersion);
		}

		/// <summary>
		/// Clearing the delay flag keeps a routine re-check from popping the overlay for the first
		/// four seconds. Clearing ServerStateIsValid forces UpdateServerState to run again.
		/// </summary>
		internal void UpdateServerVersion()
		{
			if (lobbyNetwork == null)
				return;

			lobbyNetwork.UpdateServerVersion();
			nextResetServerStateTime = Time.time + resetServerStateTimeout;
			disableDelayOnFirstMessage = false;
			ServerStateIsValid = false;
		}

		internal void Update()
		{
			if (!enabled)
				return;

			// Re-requests the version every five seconds, but only while connected.
			if (Time.time > nextResetServerStateTime && lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected)
				UpdateServerVersion();

			if (lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && ServerStateIsValid)
			{
				if (reconnectCommandExecute > 0)
					lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ReconnectComplete").AddParam("TotalTry", reconnectCommandExecute));

				disableDelayOnFirstMessage = true;
				if(lobbyNetwork.IsAuthorized)
					wasNotAuthorized = false;

				DestroyWindow();
			}
			else
			{
				// With no network at all, the timers are zeroed so that counting restarts once the
				// network returns. Reconnect logic is skipped entirely.
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					disconnectTimeElapsed = 0;
					lastReconnectExecuteTime = 0;
					reconnectCommandExecute = 0;
					disableDelayOnFirstMessage = false;
					CreateWindow(false);
					errorWindowObject.SetActive(true);
					errorWindowText.text = LocalizationManager.GetLocalizedValue("networkConnectionNotReachable");
					errorWindowText2.Text = "";
					stateText.text = "";
					buttonObject.SetActive(false);
				}
				else
				{
					// UpdateServerState returns false whenever it has taken over the overlay, so
					// the timers do not run then.
					if (!UpdateServerState())
						return;

					UpdateReconnect();

					UpdateDisconnect();
				}
			}
		}

		internal void HideWindow()
		{
			disconnectTimeElapsed = 0;
			DestroyWindow();
		}

		private void CreateWindow(bool versionCheckError)
		{
			// Lookups and the listener are set up only when the canvas is created; later calls
			// reuse it.
			if (errorCanvasObject == null)
			{
				errorCanvasObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LobbyConnectionCanvas"));

				stateText = errorCanvasObject.transform.Find<Text>("StateText");
				errorWindowObject = errorCanvasObject.transform.Find("Window").gameObject;
				errorWindowText = errorWindowObject.transform.Find<Text>("Border/Text");
				errorWindowText2 = errorWindowObject.transform.Find<ITextMeshProUGUIAdapter>("Border/Text2");
				buttonObject = errorWindowObject.transform.Find("Border/ReconnectButton").gameObject;
				// The listener is attached once per canvas instance. It is attached to the button
				// used for both update and reconnect messages, but it always runs OpenUpdatePage.
				buttonObject.GetComponent<Button>().onClick.AddListener(OpenUpdatePage);
			}
			// Toggled on every call, so the extra info shows only while the version check has
			// failed.
			errorCanvasObject.transform.Find("AdditionalInfoObj").gameObject.SetActive(versionCheckError);
		}

		private void OpenUpdatePage()
		{
			// Builds a market URL from the application identifier. The delay flag is set so that
			// returning to the app shows the overlay without waiting.
			Application.OpenURL("market://details?id=" + Application.identifier);
			disconnectTimeElapsed = 0;
			disableDelayOnFirstMessage = true;
		}

		private void DestroyWindow()
		{
			if (errorCanvasObject != null)
			{
				Object.Destroy(errorCanvasObject);
				errorCanvasObject = null;
				stateText = null;
				errorWindowText = null;
				errorWindowText2 = null;
				buttonObject = null;
			}
			// Resetting this lets each new overlay send one reconnect or stack-problem event
			// again.
			reconnectEventSent = false;
			disconnectTimeElapsed = 0;
			lastReconnectExecuteTime = 0;
			reconnectCommandExecute = 0;
		}

		private void SendReconnectEvent()
		{
			// Shares its flag with SendStackProblemEvent, so only one of the two events is sent
			// per overlay.
			if (reconnectEventSent)
				return;

			reconnectEventSent = true;
			lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("CreateReconnectWindow"));
		}

		private void SendStackProblemEvent()
		{
			if (reconnectEventSent)
				return;

			reconnectEventSent = true;
			lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("CreateStackProblemEvent").AddParam("StackStatus", lobbyNetwork.StackStatus));
		}

		private void UpdateReconnect()
		{
			if (ExternalServiceAvailableChecker.IsAvailable && lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected)
			{
				// Each frame adds at most 0.1 s, so a long pause or stall advances the timer by
				// only one step.
				lastReconnectExecuteTime += Mathf.Min(Time.unscaledDeltaTime, 0.1f);

				if (lastReconnectExecuteTime > resetServerStateTimeout)
				{
					lastReconnectExecuteTime = 0;
					reconnectCommandExecute++;
					// On the second attempt the connections are stopped instead of reconnected,
					// and the timer is set to 4 s. Traced: attempt 1 reconnects at about 5 s,
					// attempt 2 stops connections at about 10 s, and attempt 3 reconnects at about
					// 11 s. After that, attempts repeat every 5 s.
					if (reconnectCommandExecute == 2)
					{
						lobbyNetwork.StopAllConnections();
						lastReconnectExecuteTime = resetServerStateTimeout - 1f;
						return;
					}

					lobbyNetwork.Reconnect();
					lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ReconnectExecute").AddParam("CurrentTry", reconnectCommandExecute));
				}
			}
		}

		private bool UpdateServerState()
		{
			// With no version yet, a hidden, empty overlay is created once and the version is
			// requested again on each frame.
			if (string.IsNullOrEmpty(lobbyNetwork.ServerVersion))
			{
				if (errorCanvasObject == null)
				{
					CreateWindow(false);
					errorWindowObject.SetActive(false);
					errorWindowText2.Text = "";
					errorWindowText.text = "";
					stateText.text = "";
					buttonObject.SetActive(false);
				}
				lobbyNetwork.UpdateServerVersion();
				return false;
			}

			ServerStateIsValid = GetIsServerVersionValid(lobbyNetwork.ServerVersion);
			if (!ServerStateIsValid)
			{
				CreateWindow(true);
				errorWindowObject.SetActive(true);
				// Builds with Main.isChinaBuild get a different message and no button.
				errorWindowText2.Text = LocalizationManager.GetLocalizedValue(Main.isChinaBuild ? "requiredUpdateChina" : "requiredUpdate");
				errorWindowText.text = "";
				stateText.text = "";
				buttonObject.SetActive(!Main.isChinaBuild);
				buttonObject.transform.GetComponentInChildren<Text>().text = LocalizationManager.GetLocalizedValue("updateButton");
				lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowRequireUpdate").AddParam("State", lobbyNetwork.StackStatus).AddParam("Version", lobbyNetwork.ServerVersion));
				return false;
			}

			if (lobbyNetwork.StackStatus != StackStatus.Normal)
			{
				CreateWindow(false);
				errorWindowObject.SetActive(true);
				errorWindowText.text = "";
				stateText.text = "";
				buttonObject.SetActive(true);
				// A status outside the enum is shown with the key "stackStatusUnknown". A defined
				// status appends its name to "stackStatus".
				errorWindowText2.Text = LocalizationManager.GetLocalizedValue("stackStatus" + (Enum.IsDefined(typeof(StackStatus), lobbyNetwork.StackStatus) ? lobbyNetwork.StackStatus.ToString() : "Unknown"));
				SendStackProblemEvent();
				ServerStateIsValid = false;
				return false;
			}

			return true;
		}

		private void UpdateDisconnect()
		{
			disconnectTimeElapsed += Mathf.Min(Time.unscaledDeltaTime, 0.1f);

			// Past 4 s, or at once if the delay flag is set, the overlay appears. Past 30 s it
			// switches to a final error with the button.
			if (disableDelayOnFirstMessage || disconnectTimeElapsed > resetServerStateTimeout - 1f)
			{
				CreateWindow(false);

				if (disconnectTimeElapsed > 30)
				{
					errorWindowObject.SetActive(true);
					buttonObject.SetActive(true);
					stateText.text = "";
					errorWindowText.text = "";
					SendReconnectEvent();

					var messageKey = !ExternalServiceAvailableChecker.IsAvailable ? "internetNotReachable" : !ServerStateIsValid ? "stateServerNotReachable" : "serverNotReachable";
					errorWindowText2.Text = LocalizationManager.GetLocalizedValue(messageKey);
				}
				else
				{
					buttonObject.SetActive(false);
					errorWindowText2.Text = "";
					var messageKey = !ExternalServiceAvailableChecker.IsAvailable ? "connectingToInternet" : !ServerStateIsValid ? "receivingServerState" : "connectingToServer";
					// The elapsed seconds are truncated into the message, so 12.7 s shows as 12.
					var errorWindowTextValue = LocalizationManager.GetFormat(messageKey, (int)disconnectTimeElapsed);
					if (wasNotAuthorized)
					{
						errorWindowObject.SetActive(false);
						stateText.text = errorWindowTextValue;
					}
					else
					{
						errorWindowObject.SetActive(true);
						SendReconnectEvent();
						errorWindowText.text = errorWindowTextValue;
						stateText.text = "";
					}
				}
			}
		}
	}
}
