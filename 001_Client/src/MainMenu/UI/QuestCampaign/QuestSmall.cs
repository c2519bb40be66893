using System;
using Client.Lobby.QuestCampaign;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Small quest icon of the chapter's quest row: finished, in progress or not started. A quest
    /// not started yet is locked and shown grey.
    /// </summary>
    public class QuestSmall : PositionJoinable
    {
        [SerializeField] private QuestCampaignIcon icon;
        [SerializeField] private Button button;
        [SerializeField] private GameObject finishedObj;
        [SerializeField] private GameObject inProgressObj;

        public ConfigEntity Entity { get; private set; }

        public bool IsLocked { get; private set; }

        public event Action OnClick;

        public void SetEntity(ConfigEntity entity, bool isFinished = false, bool isInProgress = false, bool isNotStarted = false)
        {
            Entity = entity;
            IsLocked = isNotStarted;
            icon.SetIcon(entity.Id);
            icon.SetGrayscale(isNotStarted);
            finishedObj.SetActive(isFinished);
            inProgressObj.SetActive(isInProgress);
        }

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
