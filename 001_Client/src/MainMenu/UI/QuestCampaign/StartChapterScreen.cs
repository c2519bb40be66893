/*
 * Start screen for a campaign chapter; a click on its start button is forwarded as OnStartClicked.
 * Awake wires the listener once, so the serialized button must be set by then.
 */
using System;
using Client.Lobby.QuestCampaign;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class StartChapterScreen : MenuViewMonoBehaviour
    {
        [SerializeField]
        private Button startButton;

        public event Action OnStartClicked;
        
        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            startButton.onClick.AddListener(() =>
            {
                OnStartClicked?.Invoke();
            });
        }
    }
}
