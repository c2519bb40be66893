/*
 * Shows the player's position among leagues as up to three cards (previous, current, next), with a
 * score progress bar and a fading tooltip. Init reads the user's rating details once to fill the
 * cards and the bar. A click on a card builds tooltip text from that card's league data, places
 * the tooltip at the mouse and marks it shown. Update, driven each frame by the owner, fades the
 * tooltip toward visible or hidden. The close button and the Enabled setter both clear the shown
 * flag.
 */
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    internal class RatingMap
    {
        private LeagueCard[] leagueCards;
        private Transform transform;
        private GameObject chestObject;
        private Scrollbar curProgressbar;
        private ITextMeshProUGUIAdapter progressLabel;
        private Tooltip tooltip;
        private bool tooltipEnabled;
        private GameObject hexEmpty;
        private GameObject hexGreen;
        private GameObject hexRed;

        public RatingMap(Transform transform)
        {
            this.transform = transform;
            chestObject = transform.Find("Chest").gameObject;
            // Index 0 is the previous league, 1 the current and 2 the next. Init and the tooltip
            // rely on this order.
            leagueCards = new LeagueCard[3];

            for (int i = 0; i < leagueCards.Length; ++i)
            {
                leagueCards[i] = new LeagueCard(transform.Find($"LeagueCard{i}"));
                // Pivot 1.1 on y puts the anchor just above the tooltip's top edge, so it hangs
                // below the cursor. The right-hand card uses x 1.1 so the tooltip opens to the
                // left of the cursor, and the other cards use -0.1 so it opens to the right.
                Vector2 pivot = new Vector2
                {
                    x = i == 2 ? 1.1f : -0.1f,
                    y = 1.1f
                };

                // The index is copied so each closure keeps its own card number instead of sharing
                // the loop variable.
                int cardNum = i;
                // The handler ignores the passed info and reads the card by its stored index
                // instead.
                leagueCards[i].onClick = (info) =>
                {
                    SetTooltipText(cardNum);

                    tooltip.Pivot = pivot;
                    tooltip.SetMousePosition();
                    tooltipEnabled = true;
                };
            }

            curProgressbar = transform.FindChildComponent<Scrollbar>($"ScrollbarBgMid");
            progressLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ScrollbarBgMid/FillZone/Handle/ProgressText");
            tooltip = new Tooltip(transform.Find("TooltipBg"));

            var closeButton = transform.FindChildComponent<Button>("Button");
            // The close button only clears the flag; UpdateTooltip then fades the tooltip out over
            // the next frames.
            closeButton.onClick.AddListener(() => tooltipEnabled = false);

            hexEmpty = transform.Find("ScrollbarBgMid/HexEmpty").gameObject;
            hexGreen = transform.Find("ScrollbarBgMid/HexGreen").gameObject;
            hexRed = transform.Find("ScrollbarBgMid/HexRed").gameObject;
        }

        public void Init(RatingSystemInfo info)
        {
            RatingSystemInfo.UserRatingDetails details = info.GetUserRatingDetails();
            bool maxLeague = details.IsMaxScore;

            // With a negative league number the cards, label and bar are left as they were, but
            // the chest and hex markers below are still set.
            if (details.currentLeagueNum >= 0)
            {
                // The previous card is hidden only for the first league of rank 0. For example,
                // rank 0 league 1 or rank 1 league 0 both show it.
                if ((details.currentRankNum > 0) ||
                    (details.currentRankNum == 0 && details.currentLeagueNum > 0))
                {
                    leagueCards[0].SetActive(true);
                    LeagueInfo prevCardInfo = info.GetLeagueInfo(details.prevRankNum, details.prevLeagueNum);
                    leagueCards[0].Init(details.prevRankNum, details.prevLeagueNum, prevCardInfo);
                }
                else
                {
                    leagueCards[0].SetActive(false);
                }

                LeagueInfo curCardInfo = info.GetLeagueInfo(details.currentRankNum, details.currentLeagueNum);
                leagueCards[1].Init(details.currentRankNum, details.currentLeagueNum, curCardInfo);

                int curMinPoints = curCardInfo.minPoints;
                int curMaxPoints = curCardInfo.maxPoints;
                LeagueInfo lastCardInfo = curCardInfo;

                // At the maximum score there is no next league, so the third card is hidden and
                // the bar uses the current card's data.
                if (!maxLeague)
                {
                    leagueCards[2].SetActive(true);
                    LeagueInfo nextCardInfo = info.GetLeagueInfo(details.nextRankNum, details.nextLeagueNum);
                    leagueCards[2].Init(details.nextRankNum, details.nextLeagueNum, nextCardInfo);
                    lastCardInfo = nextCardInfo;
                }
                else
                {
                    leagueCards[2].SetActive(false);
                }

                progressLabel.Text = ((int)info.score).ToString();
                // The bar is the score's fraction of the current league's span. Score 150 with
                // bounds 100 to 200 gives (150 - 100) / 100 = 0.5. If the last shown card has
                // minPoints 0, the bar is full.
                curProgressbar.size = (lastCardInfo.minPoints == 0)
                    ? 1
                    : (float)(info.score - curMinPoints) / (curMaxPoints - curMinPoints);
            }

            chestObject.SetActive(false);
            // The empty hex is shown when there is no previous league (prevLeagueNum -1) and the
            // red hex otherwise. The green hex is shown whenever the player is not at the top
            // league.
            hexEmpty.SetActive(details.prevLeagueNum == -1);
            hexRed.SetActive(details.prevLeagueNum != -1);
            hexGreen.SetActive(!maxLeague);
        }

        public void Update()
        {
            // While the map is hidden the tooltip fade is frozen at its current alpha.
            if (!Enabled)
            {
                return;
            }
            UpdateTooltip();
        }

        public bool Enabled
        {
            get
            {
                return transform.gameObject.activeSelf;
            }
            set
            {
                transform.gameObject.SetActive(value);
                // Enabling or disabling the map hides the tooltip at once, so it never carries
                // over between showings.
                tooltipEnabled = false;
                tooltip.Alpha = 0;
            }
        }

        private void SetTooltipText(int tooltipNum)
        {
            // Uses the league info last passed to that card's Init, so the tooltip matches what
            // the card shows.
            LeagueInfo info = leagueCards[tooltipNum].CurLeagueInfo;
            
            string isPlayerCanLoseText = info.canLose ? LocalizationManager.GetLocalizedValue("canLoseLeague")
                : LocalizationManager.GetLocalizedValue("canNotLoseLeague");

            string award = string.Empty;
            if (info.matchRewards == null || info.matchRewards.Length == 0)
            {
                award = LocalizationManager.GetLocalizedValue("leagueDefaultAward");
            }
            else
            {
                // At most the first ten rewards are added; each uses the award pattern with its
                // place and points, joined without a separator.
                for (int i = 0; i < info.matchRewards.Length && i < 10; ++i)
                {
                    LeagueMatchRewardInfo rewardInfo = info.matchRewards[i];
                    award += LocalizationManager.GetFormat("leagueAwardPattern", rewardInfo.place.ToString(), rewardInfo.points.ToString());
                }
            }

            // A zero penalty leaves an empty last line. A penalty of -5 is shown as 5, since the
            // absolute value is used.
            string penaltyText = info.notActivePlayerPenalty == 0
                                    ? string.Empty
                                    : LocalizationManager.GetFormat("leaguePenalty", Math.Abs(info.notActivePlayerPenalty).ToString());

            // The layout is the can-lose line, a blank line, the award lines, then the penalty
            // line.
            string txt = $"{isPlayerCanLoseText}\n\n{award}\n{penaltyText}";
            tooltip.SetText(txt);
        }

        private void UpdateTooltip()
        {
            if (tooltipEnabled)
            {
                // Each frame alpha moves a fraction deltaTime*5 of the remaining gap toward 1. At
                // 60 fps that is about 8% per frame, so the fade slows as it nears the target.
                tooltip.Alpha = Mathf.Lerp(tooltip.Alpha, 1, Time.deltaTime * 5);
                return;
            }

            if (tooltip.Alpha != 0)
            {
                tooltip.Alpha = Mathf.Lerp(tooltip.Alpha, 0, Time.deltaTime * 5);
            }
        }

        /// <summary>
        /// One league card: it keeps the league info it was last given, shows a localized name and
        /// point range, loads the league icon, and forwards its button click through onClick.
        /// </summary>
        private class LeagueCard
        {
            public LeagueInfo CurLeagueInfo { get; private set; }
            private LeagueIcon icon;
            private ITextMeshProUGUIAdapter nameLabel;
            private ITextMeshProUGUIAdapter bordersLabel;
            private Transform transform;
            public Action<LeagueInfo> onClick;

            public LeagueCard(Transform transform)
            {
                this.transform = transform;
                var iconImg = transform.FindChildComponent<DownloadableIcon>("IconBgImgFill/Image");
                var bgImg = transform.FindChildComponent<DownloadableIcon>("IconBgImgFill/IconImgFill/Image");
                icon = new LeagueIcon(bgImg, iconImg);

                nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                bordersLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BordersText");

                var button = transform.FindChildComponent<PressableButton>("Button");
                // onClick is read at click time, so it must be assigned before the first click;
                // RatingMap sets it right after construction.
                button.onClick.AddListener(() => onClick(CurLeagueInfo));
            }

            public void Init(int rankNum, int leagueNum, LeagueInfo info)
            {
                CurLeagueInfo = info;
                string rankName = LocalizationManager.GetLocalizedValue("Rank" + rankNum);
                // The league number is shown 1-based: rank 2, league 0 shows the text for key
                // "Rank2" followed by " 1".
                nameLabel.Text = $"{rankName} {(leagueNum + 1).ToString()}";
                
                // A maxPoints of -1 marks an open-ended league, giving for example "1500+" instead
                // of "100 - 200".
                bordersLabel.Text = (info.maxPoints == -1)
                    ? (info.minPoints.ToString() + "+")
                    : $"{info.minPoints} - {info.maxPoints}";

                icon.LoadIcon(rankNum, leagueNum, true);
            }

            public void SetActive(bool value)
            {
                transform.gameObject.SetActive(value);
            }
        }
    }
}
