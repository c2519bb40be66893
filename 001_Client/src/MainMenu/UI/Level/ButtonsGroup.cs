/*
 * Finds one button per theme in the prefab, lets callers add or remove click listeners and toggle
 * lock markers, and drives the special offer button. SetupButtons decides from the profile whether
 * the offer applies. Update then shows the button with the remaining time only while the week
 * after the player's creation lasts.
 */
using System;
using System.Collections.Generic;
using Client.Network;
using Client.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Button group of the main screen: one button per theme, each with a marker, and the special
    /// offer button that counts down the days the offer lasts after the player's creation.
    /// </summary>
    class ButtonsGroup : MenuView
    {
        private static readonly TimeSpan specialOfferDuration = TimeSpan.FromDays(7);

        private readonly MainMenuManager mainMenuManager;
        private readonly Dictionary<ButtonTheme, Transform> buttons = new Dictionary<ButtonTheme, Transform>();
        private readonly Button specialOfferButton;
        private readonly ITextMeshProUGUIAdapter specialOfferTimerLabel;
        private bool specialOfferEnabled;

        public ButtonsGroup(MainMenuManager mainMenuManager, Transform parent) : base(parent, "Prefabs/UI/MainMenu/ButtonsGroup")
        {
            this.mainMenuManager = mainMenuManager;
            // Only themes with a child of the same name under "Buttons" are kept; calls for any
            // other theme are ignored.
            foreach (ButtonTheme theme in Enum.GetValues(typeof(ButtonTheme)))
            {
                var button = Transform.Find("Buttons/" + theme);
                if (button != null)
                    buttons.Add(theme, button);
            }

            specialOfferButton = Transform.Find<Button>("SpecialOfferButton");
            specialOfferTimerLabel = specialOfferButton.transform.Find<ITextMeshProUGUIAdapter>("TimerText");
            // Hidden until Update finds the offer due.
            specialOfferButton.gameObject.SetActive(false);
        }

        public void AddListener(ButtonTheme theme, UnityAction action)
        {
            Transform button;
            if (buttons.TryGetValue(theme, out button))
                button.GetComponent<Button>().onClick.AddListener(action);
        }

        public void RemoveListener(ButtonTheme theme, UnityAction action)
        {
            Transform button;
            if (buttons.TryGetValue(theme, out button))
                button.GetComponent<Button>().onClick.RemoveListener(action);
        }

        public void AddSpecialOfferListener(UnityAction action)
        {
            specialOfferButton.onClick.AddListener(action);
        }

        public void RemoveSpecialOfferListener(UnityAction action)
        {
            specialOfferButton.onClick.RemoveListener(action);
        }

        public void SetLockedMarker(ButtonTheme theme, bool active)
        {
            Transform button;
            if (buttons.TryGetValue(theme, out button))
                button.Find("Marker").gameObject.SetActive(active);
        }

        /// <summary>
        /// The special offer is for players from level 3 on who haven't bought it.
        /// </summary>
        public void SetupButtons(Profile profile)
        {
            // Until this runs the offer stays disabled, so the button is never shown.
            specialOfferEnabled = profile.LevelInfo.level >= 3 && !MainMenuManager.IsSpecialOfferPurchased;
        }

        public void Update(DateTime playerCreationTime)
        {
            // For a player created three days ago, four days are left; once seven days have passed
            // the time is negative and the button is hidden.
            TimeSpan timeLeft = playerCreationTime + specialOfferDuration - DateTime.Now;
            // The button also stays hidden until the lobby has the profile.
            bool showOffer = specialOfferEnabled && timeLeft > TimeSpan.Zero && mainMenuManager.lobbyNetwork.ProfileReceived;
            specialOfferButton.gameObject.SetActive(showOffer);
            if (showOffer)
                specialOfferTimerLabel.Text = timeLeft.GetLocalizedString();
        }
    }
}
