/*
 * Chapter completion card that shows the chapter's reward and raises OnFinishClick when its button
 * is pressed.
 */
using System;
using Client.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Карточка по завершению текущей главы.
    /// </summary>
    public class FinishChapterScreen : MenuViewMonoBehaviour
    {
        [SerializeField] private Button finishButton;
        [SerializeField] private RewardView rewardView;

        /// <summary>
        /// Задает информацию для награды.
        /// </summary>
        public void SetRewardInfo(RewardInfo rewardInfo)
        {
            // Empties the reward view before filling and rebuilding it, so only this reward is
            // listed.
            rewardView.Clear();
            rewardView.SetRewardInfo(rewardInfo);
            rewardView.Rebuild();
        }

        private void Awake()
        {
            finishButton.onClick.AddListener(() =>
            {
                OnFinishClick?.Invoke();
            });
        }

        public event Action OnFinishClick;
    }
}
