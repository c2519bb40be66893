/*
 * Fills the head bar's rating block from a rank, a zero-based league number and a score, and
 * raises OnClick when its button is pressed. The icon helper and both labels are made on the first
 * Set and reused on later calls.
 */
using System;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    /// <summary>
    /// Rating block of the head bar: the player's league icon, league name and score, with a lock
    /// over it until the rating is open to the player.
    /// </summary>
    public class PlayerRatingBlock : MonoBehaviour
    {
        public GameObject lockObject;

        [SerializeField]
        private Button button;

        [SerializeField]
        private DownloadableIcon leagueImage;

        [SerializeField]
        private DownloadableIcon leagueBgImage;

        [SerializeField]
        private GameObject leagueLabelObj;

        [SerializeField]
        private GameObject scoreLabelObj;

        private LeagueIcon leagueIcon;
        private ITextMeshProUGUIAdapter leagueLabel;
        private ITextMeshProUGUIAdapter scoreLabel;

        public event Action OnClick;

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        public void Set(int rankNum, int leagueNum, int score)
        {
            if (leagueIcon == null)
            {
                leagueIcon = new LeagueIcon(leagueImage, leagueBgImage);
                leagueLabel = leagueLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
                scoreLabel = scoreLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            }

            leagueIcon.LoadIcon(rankNum, leagueNum, true);
            // The league number is shown one-based. Rank 2 with league 0 reads as the localized
            // value of "Rank2" followed by 1; without that key in the table, "Rank2" itself is
            // shown.
            leagueLabel.Text = $"{LocalizationManager.GetLocalizedValue("Rank" + rankNum)} {(leagueNum + 1).ToString()}";
            scoreLabel.Text = score.ToString();
        }
    }
}
