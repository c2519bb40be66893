/*
 * Shows a blocking overlay while the multiplayer manager is busy or disconnected and times, in
 * unscaled seconds, how long it stays up. It reports each opening and closing to the manager with
 * a running window index and adds every frame's time to the manager's disconnect total. After 15
 * seconds it marks the manager disconnected and shows a button back to the main menu. Nothing
 * happens until multiplayerGameManager is assigned.
 */
using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MonoBehaviours
{
    public class DisconnectWindow : MonoBehaviour
    {
        internal MultiplayerGameManager multiplayerGameManager;

        CanvasGroup canvasGroup;
        ITextMeshProUGUIAdapter connectionText;
        ITextMeshProUGUIAdapter timerText;
        Button button;
        /// <summary>
        /// Seconds the window has been open; 0 means closed, and the next opening then counts as a
        /// new window.
        /// </summary>
        float disconnectionTime;
        const float DisconnectAfter = 15;
        bool toMainMenuClicked;
        /// <summary>
        /// Raised on each new opening, so an open report and its close report carry the same index.
        /// </summary>
        int windowIndex;

        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            connectionText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ConnectionText");
            timerText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("TimerText");
            button = transform.FindChildComponent<Button>("Button");
            button.onClick.AddListener(ToMainMenu);
        }

        void Update()
        {
            if (this.multiplayerGameManager == null)
                return;

            bool disconnectWindow = multiplayerGameManager.IsBusy || multiplayerGameManager.IsDisconnected;

            // Alpha and raycast blocking change together, so a closed window neither shows nor
            // catches input.
            canvasGroup.alpha = disconnectWindow ? 1f : 0f;
            canvasGroup.blocksRaycasts = disconnectWindow;

            if (!disconnectWindow)
            {
                // A close is reported only if the window had been open, with how long it stayed
                // up.
                if (disconnectionTime > 0)
                {
                    multiplayerGameManager.DisconnectWindowStateChange(false, windowIndex, disconnectionTime);
                }
                disconnectionTime = 0;
                return;
            }

            // First visible frame: the pre-increment gives the new window its index before it is
            // reported.
            if (disconnectionTime == 0)
                multiplayerGameManager.DisconnectWindowStateChange(true, ++windowIndex, 0);

            // Unscaled time keeps the timer running even when the time scale is zero.
            disconnectionTime += Time.unscaledDeltaTime;
            multiplayerGameManager.AddDisconnectTime(Time.unscaledDeltaTime);
            if (disconnectionTime < DisconnectAfter)
            {
                connectionText.Text = "Waiting for connection...";
                timerText.Text = Mathf.CeilToInt(disconnectionTime) + "s";
                button.gameObject.SetActive(false);
            }
            else
            {
                // IsDisconnected is part of the show condition, so from here on the window stays
                // open.
                multiplayerGameManager.IsDisconnected = true;
                connectionText.Text = "You are disconnected";
                button.gameObject.SetActive(true);
            }
        }

        void ToMainMenu()
        {
            // Repeated clicks load the main menu only once.
            if (!toMainMenuClicked)
            {
                toMainMenuClicked = true;
                Main.LoadMainMenu(true, false);
            }
        }
    }
}
