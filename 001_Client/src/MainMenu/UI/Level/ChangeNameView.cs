/*
 * Fills the name field with the current name and shows the cost only when the change isn't free.
 * Update enables OK only for a changed, non-empty name the player can pay for. On OK the name is
 * sent twice: first as a check, then, only if the check passes, as the real change. Any error
 * shows a message, and success closes the window.
 */
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Name change window. The lobby checks the typed name first and then changes it; the first
    /// change is free, every later one costs silver, which the window shows.
    /// </summary>
    class ChangeNameView : MenuView
    {
        /// <summary>
        /// Cost in silver of every change after the first.
        /// </summary>
        private const int changeNameCost = 10000;

        private readonly MainMenuManager mainMenuManager;
        private readonly InputField nameInput;
        private readonly Button okButton;
        private readonly GameObject cancelButtonObj;
        private readonly GameObject costObj;
        private readonly ITextMeshProUGUIAdapter costLabel;
        private readonly ITextMeshProUGUIAdapter errorLabel;
        private bool requestInProgress;

        public ChangeNameView(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/ChangeNameView")
        {
            this.mainMenuManager = mainMenuManager;
            nameInput = Transform.FindChildComponent<InputField>("Window/NameInput");
            okButton = Transform.FindChildComponent<Button>("Window/OkButton");
            okButton.onClick.AddListener(ChangeName);
            cancelButtonObj = Transform.Find("Window/CancelButton").gameObject;
            cancelButtonObj.GetComponent<Button>().onClick.AddListener(Hide);
            costObj = Transform.Find("Window/Cost").gameObject;
            costLabel = costObj.transform.FindChildComponent<ITextMeshProUGUIAdapter>("CostText");
            errorLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/ErrorText");
        }

        public override void Show()
        {
            base.Show();
            // A player who has changed their name before pays for the next change.
            bool paid = mainMenuManager.lobbyNetwork.LocalProfile.countOfChangedNames > 0;
            costObj.SetActive(paid);
            costLabel.Text = changeNameCost.ToString();
            // Show always restores the cancel button, because ShowAsFirst hides it.
            cancelButtonObj.SetActive(true);
            nameInput.text = mainMenuManager.lobbyNetwork.LocalProfile.displayName;
            errorLabel.Text = string.Empty;
        }

        /// <summary>
        /// The first prompt, after the player's first level up, has to be answered.
        /// </summary>
        public void ShowAsFirst()
        {
            Show();
            // Hides cancel after Show has restored it, so the player has to confirm a name.
            cancelButtonObj.SetActive(false);
        }

        public void Update()
        {
            if (!IsVisible)
                return;

            var profile = mainMenuManager.lobbyNetwork.LocalProfile;
            string name = nameInput.text.Trim();
            // A first change needs no silver; after one change, 9999 silver with a cost of 10000
            // keeps OK disabled.
            bool enoughSilver = profile.countOfChangedNames == 0 || profile.silver >= changeNameCost;
            // The name is compared after trimming, so adding spaces around the current name
            // doesn't enable OK.
            okButton.interactable = !requestInProgress && enoughSilver && name.Length > 0 && name != profile.displayName;
        }

        private void ChangeName()
        {
            string name = nameInput.text.Trim();
            // The flag stays set through both requests and is cleared only by the last callback to
            // run.
            requestInProgress = true;
            errorLabel.Text = string.Empty;
            // The check call passes true and must return Ok; the change call passes false and must
            // return OkAndChanged.
            mainMenuManager.lobbyNetwork.ChangeNameRequest(name, true, checkResponse =>
            {
                if (checkResponse.HasError || checkResponse.result != ChangeNameResponse.Result.Ok)
                {
                    requestInProgress = false;
                    ShowError(checkResponse);
                    return;
                }

                mainMenuManager.lobbyNetwork.ChangeNameRequest(name, false, response =>
                {
                    requestInProgress = false;
                    if (response.HasError || response.result != ChangeNameResponse.Result.OkAndChanged)
                    {
                        ShowError(response);
                        return;
                    }
                    Hide();
                });
            });
        }

        private void ShowError(ChangeNameResponse response)
        {
            errorLabel.Text = LocalizationManager.GetLocalizedValue(
                !response.HasError && response.result == ChangeNameResponse.Result.BadName ? "changeNameBadName" : "changeNameError");
        }
    }
}
