using System;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Level block of the head bar: the player's level and the experience gained towards the next
    /// one.
    /// </summary>
    public class PlayerLevelBlock : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject levelLabelObj;

        [SerializeField]
        private Scrollbar expBar;

        private ITextMeshProUGUIAdapter levelLabel;

        public event Action OnClick;

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        /// <summary>
        /// Experience requirements are totals from the start, so the bar shows the part between
        /// this level's requirement and the next one's; at the last level it is full.
        /// </summary>
        public void Set(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo)
        {
            if (levelLabel == null)
                levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            levelLabel.Text = profileLevelInfo.level.ToString();

            if (profileLevelInfo.level >= levelsInfo.MaxLevel)
            {
                expBar.size = 1f;
                return;
            }

            int curExp = levelsInfo.GetLevelInfo(profileLevelInfo.level).expRequirement;
            int nextExp = levelsInfo.GetLevelInfo(profileLevelInfo.level + 1).expRequirement;
            expBar.size = nextExp > curExp
                ? Mathf.Clamp01((float)(profileLevelInfo.experience - curExp) / (nextExp - curExp))
                : 1f;
        }
    }
}
