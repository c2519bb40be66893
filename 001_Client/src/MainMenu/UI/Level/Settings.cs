/*
 * Builds the settings window from its prefab under the menu canvas and wires the close and
 * change-name buttons. Update, called by the owner, copies the profile's display name and id into
 * the labels while the window is visible and the profile has arrived.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Settings window of the menu: the player's name and id, the sound switches (they keep
    /// themselves), and a button to change the name.
    /// </summary>
    class Settings : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly ITextMeshProUGUIAdapter nameLabel;
        private readonly ITextMeshProUGUIAdapter idLabel;

        public Settings(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Settings")
        {
            this.mainMenuManager = mainMenuManager;
            nameLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/NameText");
            idLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/IdText");
            Transform.FindChildComponent<Button>("Window/CloseButton").onClick.AddListener(Hide);
            Transform.FindChildComponent<Button>("Window/ChangeNameButton").onClick.AddListener(() =>
            {
                // Settings is hidden before the change-name view opens, so the two windows are
                // never shown together.
                Hide();
                mainMenuManager.changeNameView.Show();
            });
        }

        public void Update()
        {
            // While hidden, or before the profile arrives, the labels keep their last text.
            if (!IsVisible || !mainMenuManager.lobbyNetwork.ProfileReceived)
                return;

            var profile = mainMenuManager.lobbyNetwork.LocalProfile;
            nameLabel.Text = profile.displayName;
            idLabel.Text = profile.id;
        }
    }
}
