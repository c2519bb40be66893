/*
 * Creates a settings window and a button that opens it on the HUD canvas. The window's close
 * button and the Escape key hide it, and its main-menu button hides it, sends the exit-match
 * analytics event and then loads the main menu. IsActive reports whether the window is open, and
 * Escape is only checked when Update is called.
 */
using UnityEngine;

namespace Client.Game.HUD
{
    internal class SettingsWindow
    {
        private readonly GameObject window;
        internal readonly GameObject settingsButtonObject;

        internal bool IsActive => window.activeSelf;

        internal SettingsWindow(HUDView hud)
        {
            // Create settings window.
            this.window = Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/UI/HUD/Settings"), hud.canvas.transform, false
            );
            // The window starts closed and opens only through the settings button.
            this.window.SetActive(false);
            this.window.transform.Find<UnityEngine.UI.Button>("Window/MainMenuButton").onClick.AddListener(() =>
            {
                this.window.SetActive(false);
                // The analytics event is sent before the main-menu load is requested.
                hud.gameManager.SendAnalyticsExitMatch();
                Main.LoadMainMenu(gameInterrupted: true, true);
            });
            this.window.transform.Find<UnityEngine.UI.Button>("Window/CloseButton").onClick.AddListener(() =>
            {
                this.window.SetActive(false);
            });

            // Create settings button.
            this.settingsButtonObject = Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/UI/HUD/SettingsButton"), hud.canvas.transform, false
            );
            this.settingsButtonObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                this.window.SetActive(true);
            });
        }

        internal void Update()
        {
            // Escape is ignored while the window is closed.
            if (!this.window.activeSelf)
                return;

            // GetKey fires on every frame the key is held, but after the first frame the window is
            // already closed and the early return applies.
            if (Input.GetKey(KeyCode.Escape))
            {
                this.window.SetActive(false);
            }
        }
    } 
}
