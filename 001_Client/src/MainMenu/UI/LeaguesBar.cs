/*
 * Drives a progress bar between the player's current league and the next one. It shows both league
 * icons, labels the current league's point bounds, and sizes the scrollbar by how much of that
 * range the score covers. A constructor must run before Init, because Init and SetValue rely on
 * the icons, labels and scrollbar it finds. Init also keeps the computed rating details for
 * callers to read, and the plain SetValue and GetValue let callers set or read the fill directly.
 */
using System;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class LeaguesBar
    {
        public RatingSystemInfo.UserRatingDetails CurrentUserRatingDetails { get; private set; }
        
        private LeagueIcon curLeagueIcon;
        private LeagueIcon nextLeagueIcon;

        private ITextMeshProUGUIAdapter minPointsLabel;
        private ITextMeshProUGUIAdapter maxPointsLabel;

        private Scrollbar scrollbar;

        public LeaguesBar(Transform transform)
        {
            var curBg = UiExtensions.FindChildComponent<DownloadableIcon>(transform, "CurLeagueBgImgFill/Image");
            var nextBg = UiExtensions.FindChildComponent<DownloadableIcon>(transform, "NextLeagueBgImgFill/Image");
            // Each icon image is looked up at two paths, either directly under the bar or nested
            // under its background object; the exception is thrown only when neither path
            // resolves.
            var curImg = transform.Find("CurLeagueImgFill/Image");
            if (!curImg) curImg = transform.Find("CurLeagueBgImgFill/CurLeagueImgFill/Image");
            var nextImg = transform.Find("NextLeagueImgFill/Image");
            if (!nextImg) nextImg = transform.Find("NextLeagueBgImgFill/NextLeagueImgFill/Image");
            if(!curImg || !nextImg)
                throw new NullReferenceException("Can not find league icon");
            var cur = curImg.GetComponent<DownloadableIcon>();
            var next = nextImg.GetComponent<DownloadableIcon>();
            curLeagueIcon = new LeagueIcon(cur, curBg);
            nextLeagueIcon = new LeagueIcon(next, nextBg);

            InitObjects(transform, new LeagueIcon(cur, curBg), new LeagueIcon(next, nextBg));
        }

        public LeaguesBar(Transform transform, LeagueIcon curIcon, LeagueIcon nextIcon)
        {
            InitObjects(transform, curIcon, nextIcon);
        }

        private void InitObjects(Transform transform, LeagueIcon curIcon, LeagueIcon nextIcon)
        {
            curLeagueIcon = curIcon;
            nextLeagueIcon = nextIcon;
            minPointsLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "Texts/PointsMin");
            maxPointsLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "Texts/PointsMax");
            scrollbar = UiExtensions.FindChildComponent<Scrollbar>(transform, "Scrollbar");
        }

        public virtual void Init(RatingSystemInfo info)
        {
            // A null info leaves the bar as it was.
            if (info == null) return;
            var points = info.score;
            CurrentUserRatingDetails = info.GetUserRatingDetails();
            curLeagueIcon.LoadIcon(CurrentUserRatingDetails.currentRankNum, CurrentUserRatingDetails.currentLeagueNum, true);

            // When the next rank and league equal the current ones there is nothing further to
            // reach, so the next icon is hidden.
            if (CurrentUserRatingDetails.currentRankNum == CurrentUserRatingDetails.nextRankNum &&
                CurrentUserRatingDetails.currentLeagueNum == CurrentUserRatingDetails.nextLeagueNum)
                nextLeagueIcon.Hide();
            else
            {
                nextLeagueIcon.Show();
                nextLeagueIcon.LoadIcon(CurrentUserRatingDetails.nextRankNum, CurrentUserRatingDetails.nextLeagueNum, true);
            }

            var curLeagueInfo = info.GetCurrentLeagueInfo(CurrentUserRatingDetails);

            minPointsLabel.Text = curLeagueInfo.minPoints.ToString();
            // A maxPoints of -1 leaves the upper label blank.
            maxPointsLabel.Text = curLeagueInfo.maxPoints == -1 ? string.Empty : curLeagueInfo.maxPoints.ToString();

            SetValue(points, curLeagueInfo);
        }

        public void SetValue(float score, LeagueInfo curLeagueInfo)
        {
            // Fill is (score - min) / (max - min): with min 100, max 300 and score 250 the size is
            // 0.75. A zero or negative range, such as when maxPoints is -1, gives a full bar. This
            // method does not clamp, so a score outside the range produces a value below 0 or
            // above 1.
            int range = curLeagueInfo.maxPoints - curLeagueInfo.minPoints;
            scrollbar.size = range <= 0 ? 1f : (score - curLeagueInfo.minPoints) / range;
        }

        public void SetValue(float value)
        {
            scrollbar.size = value;
        }

        public float GetValue()
        {
            return scrollbar.size;
        }
    }
}
