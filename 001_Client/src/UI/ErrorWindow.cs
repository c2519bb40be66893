/*
 * Creates the window from its Resources prefab only on first use and keeps it across scene loads.
 * A second error while the window is open only replaces the text. Enabled reports whether the
 * window exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// The window that shows an exception. While it is open Main pauses its state machine; its
    /// button closes it.
    /// </summary>
    public static class ErrorWindow
    {
        private static GameObject window;

        public static bool Enabled
        {
            get { return window != null; }
        }

        public static void ShowError(string message, string stackTrace)
        {
            if (window == null)
            {
                window = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/ErrorWindow"));
                Object.DontDestroyOnLoad(window);
                window.transform.FindChildComponent<Button>("Window/Button").onClick.AddListener(Hide);
                // The close listener and the localized button label are set once, when the window
                // is created.
                window.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/Button/Text").Text = LocalizationManager.GetLocalizedValue("errorScreenButtonText");
            }
            window.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/Text").Text = message + "\n" + stackTrace;
        }

        private static void Hide()
        {
            Object.Destroy(window);
            // Clearing the field makes Enabled false and lets the next ShowError build a new
            // window.
            window = null;
        }
    }
}
