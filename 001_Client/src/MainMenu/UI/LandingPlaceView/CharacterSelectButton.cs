using System;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.LandingPlaceView
{
    /// <summary>
    /// A character's button in the landing place popup: its energy, whether the player has the
    /// character, and whether it is the selected one. The button is dimmed while another
    /// character is selected.
    /// </summary>
    class CharacterSelectButton : MonoBehaviour
    {
        [SerializeField] Button button;
        [SerializeField] GameObject selectedObj;
        [SerializeField] GameObject lockedObj;
        [SerializeField] GameObject energyLabelObj;
        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] float notSelectedOpacity = 0.5f;

        ITextMeshProUGUIAdapter energyLabel;
        bool selected;

        public bool IsReceived { get; private set; }

        public event Action OnClick;

        public void SetData(CharacterData data)
        {
            if (energyLabel == null)
                energyLabel = energyLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            energyLabel.Text = data.GetEnergyAtThisMoment().ToString();
        }

        public void SetIsReceived(bool received)
        {
            IsReceived = received;
            lockedObj.SetActive(!received);
        }

        public void SetSelected(bool selected)
        {
            this.selected = selected;
            selectedObj.SetActive(selected);
        }

        public void SetAnyCharacterSelected(bool anySelected)
        {
            canvasGroup.alpha = !anySelected || selected ? 1f : notSelectedOpacity;
        }

        void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
