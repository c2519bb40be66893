/*
 * Puts the player-name prefab under the menu canvas. Update, called by its owner, shows it only on
 * the main screen once the profile has arrived, and keeps the label equal to the profile's display
 * name.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// The player's name on the main screen, kept up to date with the profile.
    /// </summary>
    class PlayerName
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly GameObject gameObject;
        private readonly ITextMeshProUGUIAdapter nameLabel;

        public PlayerName(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            gameObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainMenu/PlayerName"),
                mainMenuManager.canvasTransform, false);
            nameLabel = gameObject.transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
        }

        public void Update()
        {
            bool visible = mainMenuManager.lobbyNetwork.ProfileReceived &&
                           mainMenuManager.GetCurrentScreen() == MenuScreen.Main;
            // SetActive is called only when visibility actually changes, not every frame.
            if (gameObject.activeSelf != visible)
                gameObject.SetActive(visible);
            // The label is written only when the name differs, which avoids a text update every
            // frame.
            if (visible && nameLabel.Text != mainMenuManager.lobbyNetwork.LocalProfile.displayName)
                nameLabel.Text = mainMenuManager.lobbyNetwork.LocalProfile.displayName;
        }
    }
}
