/*
 * Instantiates the match-finished panel under the HUD canvas, keeps it hidden, and fills its
 * title, message and place labels when one of the Show methods is called. Its continue button
 * hides the panel and loads the main menu.
 */
using Client.Network.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.MatchFinished
{
    /// <summary>
    /// The screen shown when the match ends for the local player: a win, or a loss with what
    /// killed them and the place they took. Its button leaves for the main menu.
    /// </summary>
    internal class MatchFinishedScreen
    {
        private readonly GameObject gameObject;
        private readonly Text titleLabel;
        private readonly Text messageLabel;
        private readonly Text placeLabel;

        internal MatchFinishedScreen(HUDView hud)
        {
            // False keeps the prefab's local layout under the canvas instead of its world
            // position.
            gameObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/MatchFinished"), hud.canvas.transform, false);
            titleLabel = gameObject.FindChildComponent<Text>("Title");
            messageLabel = gameObject.FindChildComponent<Text>("Message");
            placeLabel = gameObject.FindChildComponent<Text>("Place");
            // Hides the panel before loading the main menu.
            gameObject.FindChildComponent<Button>("ContinueButton").onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                Main.LoadMainMenu(false, true);
            });
            gameObject.SetActive(false);
        }

        internal void ShowWinMessage()
        {
            // A win always shows place 1 and no message.
            Show(LocalizationManager.GetLocalizedValue("matchFinishedWin"), string.Empty, 1);
        }

        internal void ShowLoseMessage(string killerName, int place)
        {
            Show(LocalizationManager.GetLocalizedValue("matchFinishedLose"),
                LocalizationManager.GetFormat("matchFinishedKilledBy", killerName), place);
        }

        internal void ShowLoseMessage(DamageSource damageSource, int place)
        {
            // The localization key is built from the DamageSource member's name, so each damage
            // source needs its own "matchFinishedKilledBy" key with that name appended.
            Show(LocalizationManager.GetLocalizedValue("matchFinishedLose"),
                LocalizationManager.GetLocalizedValue("matchFinishedKilledBy" + damageSource), place);
        }

        internal void ShowSuicideMessage(int place)
        {
            Show(LocalizationManager.GetLocalizedValue("matchFinishedLose"),
                LocalizationManager.GetLocalizedValue("matchFinishedSuicide"), place);
        }

        private void Show(string title, string message, int place)
        {
            titleLabel.text = title;
            messageLabel.text = message;
            // Every ending, win or loss, shows the place through the same "matchFinishedPlace"
            // format.
            placeLabel.text = LocalizationManager.GetFormat("matchFinishedPlace", place);
            gameObject.SetActive(true);
            // Moving it to the last sibling draws it above the rest of the HUD.
            gameObject.transform.SetAsLastSibling();
        }
    }
}
