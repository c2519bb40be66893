/*
 * Drives a main-menu achievements screen: it asks the lobby network for achievement data, then
 * fills a scrolling list with one row per achievement group for the selected category, plus a
 * pop-up that lists every tier of one group. The single callback in AchievementDataRequest is
 * where state arrives: it stores the sorted catalogue and the player's received entries, then
 * calls RefreshAchievementList and, if the pop-up is open, ShowAchievementGroupWindow. Both views
 * reuse pooled row objects cloned from hidden templates and stack them by hand from the top. Claim
 * buttons on rows send the same request with a group and tier, and the requestInProgress flag
 * allows only one request in flight at a time.
 */
using System;
using System.Collections.Generic;
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    internal sealed class AchievementsWindow : MenuView
    {
        /// <summary>
        /// Indexed directly by achievement tier in both row types, so tiers must lie between 0 and
        /// 5; tier 0 gets an empty suffix after the group name.
        /// </summary>
        private static readonly string[] RomanNumbers =
        {
            "",
            "I",
            "II",
            "III",
            "IV",
            "V"
        };

        /// <summary>
        /// Shared comparer used to sort the achievement array once per response, so the list and
        /// the pop-up both read groups in category, name and tier order.
        /// </summary>
        private static readonly AchievementComparer achievementComparer = new AchievementComparer();

        private readonly GameObject achievementGroupWindowItemTemplate;
        private readonly GameObject achievementGroupWindowObject;
        private readonly ITextMeshProUGUIAdapter achievementGroupWindowCaption;
        private readonly ScrollRect achievementGroupWindowScrollView;
        /// <summary>
        /// Pool for pop-up rows; entries are never removed, and the ones beyond the current group's
        /// count are only deactivated.
        /// </summary>
        private readonly List<AchievementGroupItem> achievementGroupItems = new List<AchievementGroupItem>();
        /// <summary>
        /// Pool for the main list rows, one per visible group; rows keep their index and are
        /// overwritten in place when a higher tier replaces a lower one.
        /// </summary>
        private readonly List<AchievementItem> achievementItems = new List<AchievementItem>(15);
        /// <summary>
        /// Indexed by the integer value of a category, because InitCategory activates the frame
        /// whose index equals (int) currentAchievementCategory.
        /// </summary>
        private readonly GameObject[] categoryButtonSelectFrames = new GameObject[3];

        private readonly GameObject achievementProgressInactiveButton;
        private readonly GameObject achievementProgressRewardButton;
        private readonly ITextMeshProUGUIAdapter achievementProgressPoints;
        private readonly Scrollbar achievementProgressScrollbar;
        private readonly GameObject achievementsLoadingTextObject;

        private readonly GameObject body;
        private readonly GameObject head;

        private readonly MainMenuManager mainMenuManager;
        private readonly GameObject template;
        private readonly ScrollRect scrollRect;

        /// <summary>
        /// Group shown in the pop-up, or null when it is closed; a non-null value makes each data
        /// response rebuild the pop-up.
        /// </summary>
        private string achievementGroupWindowName;
        private Network.Responses.Lobby.AchievementDataResponse.Achievement[] achievements;
        /// <summary>
        /// Keyed by group and tier joined with an underscore, as built in IsAchievementReceived;
        /// the count is also read as the number of received achievements for the progress bar.
        /// </summary>
        private Dictionary<string, Network.Responses.Lobby.AchievementDataResponse.PlayerAchievement>
            playerAchievements;

        /// <summary>
        /// Set before a request is sent and cleared first thing in its callback; while true, new
        /// requests are dropped and every claim button is made non-interactable by Update.
        /// </summary>
        private bool requestInProgress;
        private Network.Responses.Lobby.AchievementDataResponse.Achievement.Category currentAchievementCategory;
        internal bool AchievementsRewardAvailable { get; private set; }

        /// <summary>
        /// One flag per category index 0 to 3, filled by RefreshAchievementList; index 3 drives the
        /// progress reward button instead of a category tab.
        /// </summary>
        private List<bool> unclaimedRewards = new List<bool>();
        
        /// <summary>
        /// Pop-up row height passed for achievements not yet received, which show their progress
        /// bars.
        /// </summary>
        private const float DefaultAchievementGroupWindowItemTemplateTemplateHeightMax = 190f;
        /// <summary>
        /// Pop-up row height passed for received achievements, whose progress bars are hidden.
        /// </summary>
        private const float DefaultAchievementGroupWindowItemTemplateTemplateHeightMin = 150f;

        internal AchievementsWindow(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform,
            "Prefabs/UI/MainMenu/AchievementsWindow")
        {
            // Adds four entries (indices 0 to 3) so that indexing by (int) category in
            // RefreshAchievementList stays in range for every category value up to 3.
            for(int i = 0; i <= 3; i++){
                unclaimedRewards.Add(false);
            }
            
            this.mainMenuManager = mainMenuManager;

            head = Transform.Find("Head").gameObject;
            body = Transform.Find("Body").gameObject;
            achievementProgressScrollbar = body.transform.Find<Scrollbar>("AchievementProgress/ProgressBar");
            achievementProgressPoints = achievementProgressScrollbar.transform.Find<ITextMeshProUGUIAdapter>(
                "ProgressPoints");
            achievementProgressRewardButton = body.transform.Find("AchievementProgress/ReceiveRewardButton").gameObject;
            achievementProgressInactiveButton =
                body.transform.Find("AchievementProgress/InactiveRewardButton").gameObject;

            // The progress reward button opens the pop-up for the group named
            // "achievements_progress", listing every tier of that group like any other group.
            achievementProgressRewardButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowAchievementGroupWindow("achievements_progress");
            });
            
            var headTransform = head.transform;
            Transform bodyTransform = body.transform;

            achievementsLoadingTextObject = Transform.Find("AchievementsLoadingText").gameObject;
            // The loading text stays visible until the first successful response hides it and
            // shows head and body.
            achievementsLoadingTextObject.SetActive(true);

            template = bodyTransform.Find("AchievementScrollView/Viewport/Content/Achievement").gameObject;
            // The list row template is kept hidden; only clones made in RefreshAchievementList are
            // shown.
            template.SetActive(false);

            scrollRect = bodyTransform.Find<ScrollRect>("AchievementScrollView");

            headTransform.Find<Button>("GeneralCategoryButton").onClick.AddListener(() =>
            {
                InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.General);
            });
            headTransform.Find<Button>("WeaponCategoryButton").onClick.AddListener(() =>
            {
                InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.Weapon);
            });
            headTransform.Find<Button>("MatchCategoryButton").onClick.AddListener(() =>
            {
                InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.Match);
            });

            // Category tabs stay disabled until a response arrives, since InitCategory would
            // return early anyway while achievements is null.
            headTransform.Find<CanvasGroup>("GeneralCategoryButton").interactable = false;
            headTransform.Find<CanvasGroup>("WeaponCategoryButton").interactable = false;
            headTransform.Find<CanvasGroup>("MatchCategoryButton").interactable = false;

            // The frames go into the array by category value rather than by on-screen order, so
            // Match sits at index 1 and Weapon at index 2.
            categoryButtonSelectFrames[0] = head.transform.Find("GeneralCategoryButton/SelectFrame").gameObject;
            categoryButtonSelectFrames[2] = head.transform.Find("WeaponCategoryButton/SelectFrame").gameObject;
            categoryButtonSelectFrames[1] = head.transform.Find("MatchCategoryButton/SelectFrame").gameObject;

            head.SetActive(false);
            body.SetActive(false);

            achievementGroupWindowObject = Transform.Find("AchievementGroupWindow").gameObject;
            achievementGroupWindowScrollView =
                achievementGroupWindowObject.transform.Find<ScrollRect>("ScrollView");
            achievementGroupWindowItemTemplate =
                achievementGroupWindowScrollView.transform.Find("Viewport/Content/Achievement").gameObject;
            achievementGroupWindowItemTemplate.SetActive(false);
            achievementGroupWindowCaption =
                achievementGroupWindowScrollView.transform.Find<ITextMeshProUGUIAdapter>("GroupName");

            // Clicking outside the pop-up closes it and clears the recorded group, which stops
            // later responses from reopening it.
            achievementGroupWindowObject.transform.Find<Button>("Background").onClick.AddListener(() =>
            {
                achievementGroupWindowObject.GetComponent<Animation>().Play("HideMenuView");
                achievementGroupWindowName = null;
            });
        }
        
        /// <summary>
        /// Closes the pop-up along with the window so it does not reappear from a late response or
        /// on the next show.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            if (achievementGroupWindowName != null)
            {
                achievementGroupWindowName = null;
                achievementGroupWindowObject.GetComponent<Animation>().Play("HideMenuView");
            }
        }

        public override void Show()
        {
            base.Show();

            // Asks for a fresh profile and achievement data each time the window opens; the data
            // answer arrives later through the callback.
            mainMenuManager.lobbyNetwork.UpdateProfile();
            
            // No group or tier is passed, so this request claims nothing and only fetches data.
            AchievementDataRequest(null, 0);
            // The flags read here come from the previous refresh, because the request above has
            // not answered yet. A pending reward in General, or no pending reward at all, opens
            // General; otherwise Match is preferred over Weapon, and if neither of those is
            // flagged the last category stays selected.
            if (AchievementsRewardAvailable && !unclaimedRewards[0])
            {
                if (unclaimedRewards[1])
                {
                    InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.Match);
                }
                else if (unclaimedRewards[2])
                {
                    InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.Weapon);
                }
            }
            else
            {
                InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category.General);
            }
        }

        /// <summary>
        /// Clicking a list row opens the pop-up for that row's whole group, not just the tier it
        /// shows.
        /// </summary>
        private void AchievementItemClicked(AchievementItem achievementItem)
        {
            ShowAchievementGroupWindow(achievementItem.group);
        }

        private void ShowAchievementGroupWindow(string group)
        {
            // The caption key is "achievement_" plus the group, the same key the row names and the
            // comparer use.
            achievementGroupWindowCaption.Text = LocalizationManager.GetLocalizedValue("achievement_" + group);

            var received = false;
            var contentCount = 0;
            // Because achievements is sorted, a group's tiers are met in ascending tier order, so
            // the pop-up lists them from the lowest tier down.
            foreach (var achievement in achievements)
            {
                if (achievement.group != group)
                {
                    continue;
                }

                AchievementGroupItem achievementGroupItem;
                // Grows the pool only when more rows are needed than have ever been created;
                // otherwise the row at the same index is reused.
                if (contentCount >= achievementGroupItems.Count)
                {
                    achievementGroupItem = new AchievementGroupItem(
                        UnityEngine.Object.Instantiate(achievementGroupWindowItemTemplate, achievementGroupWindowItemTemplate.transform.parent, false),
                        this);
                    achievementGroupItems.Add(achievementGroupItem);
                }
                else
                {
                    achievementGroupItem = achievementGroupItems[contentCount];
                }

                achievementGroupItem.gameObject.SetActive(true);

                received = IsAchievementReceived(achievement);
                // Refresh must run before the position code below, because it sets the row's own
                // height, which the next row reads through sizeDelta.y.
                achievementGroupItem.Refresh(achievement, received ? DefaultAchievementGroupWindowItemTemplateTemplateHeightMin : DefaultAchievementGroupWindowItemTemplateTemplateHeightMax, received);

                RectTransform rectTransform = achievementGroupItem.rectTransform;
                float pos = 0;
                // Each row after the first starts 10 units below the bottom of the previous one,
                // e.g. a previous row at y = -200 with height 190 puts this row at -400.
                if (contentCount > 0)
                {
                    pos = achievementGroupItems[contentCount - 1].rectTransform.anchoredPosition.y - achievementGroupItems[contentCount - 1].rectTransform.sizeDelta.y;
                    pos -= 10f;
                }

                rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, pos);
                contentCount++;
            }

            // Hides pooled rows left over from a larger group shown earlier.
            for (var i = contentCount; i < achievementGroupItems.Count; i++)
            {
                achievementGroupItems[i].gameObject.SetActive(false);
            }

            if (contentCount > 0)
            {
                // Content height is the distance from the top to the bottom of the last row, e.g.
                // a last row at -400 with height 150 gives |150 - (-400)| = 550.
                float val = achievementGroupItems[contentCount - 1].rectTransform.sizeDelta.y - achievementGroupItems[contentCount - 1].rectTransform.localPosition.y;
                ((RectTransform)achievementGroupWindowItemTemplate.transform.parent).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(val));
            }
            else
            {
                ((RectTransform) achievementGroupWindowItemTemplate.transform.parent).SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Vertical,
                    Mathf.Abs(received ? DefaultAchievementGroupWindowItemTemplateTemplateHeightMin : DefaultAchievementGroupWindowItemTemplateTemplateHeightMax));
            }

            achievementGroupWindowObject.GetComponent<Animation>().Play("ShowMenuView");
            // Recorded after the rebuild so that a later response can call this method again with
            // the same group.
            achievementGroupWindowName = group;
            // Scrolls the pop-up back to the top, since (0, 1) is the upper end in normalized
            // coordinates.
            achievementGroupWindowScrollView.normalizedPosition = new Vector2(0f, 1f);
        }

        private void InitCategory(Network.Responses.Lobby.AchievementDataResponse.Achievement.Category category)
        {
            // Before the first response there is nothing to list, and RefreshAchievementList would
            // read the null array.
            if (achievements == null)
            {
                return;
            }

            currentAchievementCategory = category;
            RefreshAchievementList();

            for (var i = 0; i < categoryButtonSelectFrames.Length; i++)
            {
                // Shows only the frame whose index equals the category's integer value; this
                // relies on the index layout set up in the constructor.
                categoryButtonSelectFrames[i].SetActive(i == (int) currentAchievementCategory);
            }
        }

        /// <summary>
        /// Called from outside once per frame. It retries the first data request until a catalogue
        /// exists, but only once the lobby reports authorization and a received profile.
        /// </summary>
        internal void Update()
        {
            if (achievements == null && !requestInProgress && mainMenuManager.lobbyNetwork.IsAuthorized &&
                mainMenuManager.lobbyNetwork.ProfileReceived)
            {
                AchievementDataRequest(null, 0);
            }
            
            // Locks every claim button in both views while a request is pending, so a second claim
            // cannot be sent before the first answer arrives.
            foreach (AchievementItem achievementItem in achievementItems)
            {
                achievementItem.receiveRewardButton.interactable = !requestInProgress;
            }

            foreach (AchievementGroupItem acievementGroupItem in achievementGroupItems)
            {
                acievementGroupItem.receiveRewardButton.interactable = !requestInProgress;
            }
        }

        /// <summary>
        /// Sends one request that either just fetches data (null group) or also claims the reward
        /// for the given group and tier. Calls made while another request is pending are dropped
        /// silently, not queued.
        /// </summary>
        private void AchievementDataRequest(string receiveRewardAchievementCategory, int receiveRewardAchievementTier)
        {
            if (requestInProgress)
            {
                return;
            }

            requestInProgress = true;
            
            // The first argument tells the network layer whether a catalogue is already held; the
            // callback below keeps the old array when the response carries none.
            mainMenuManager.lobbyNetwork.AchievementDataRequest(achievements != null, receiveRewardAchievementCategory, receiveRewardAchievementTier,
                response =>
                {
                    // Cleared before any early return, so a failed or late response never leaves
                    // the window blocked from sending again.
                    requestInProgress = false;
                    
                    // Returns when the view's transform is gone, as the UI objects touched below
                    // would no longer be usable.
                    if (Transform == null)
                    {
                        return;
                    }
                    
                    // On error the loading text, disabled tabs and previous data all stay as they
                    // were.
                    if (response.HasError)
                    {
                        Debug.LogError("Achievement data receive error: " + response.error);
                        return;
                    }

                    achievementsLoadingTextObject.SetActive(false);
                    head.SetActive(true);
                    body.SetActive(true);
                    
                    head.transform.Find<CanvasGroup>("GeneralCategoryButton").interactable = true;
                    head.transform.Find<CanvasGroup>("WeaponCategoryButton").interactable = true;
                    head.transform.Find<CanvasGroup>("MatchCategoryButton").interactable = true;

                    if (response.achievements != null)
                    {
                        achievements = response.achievements;
                        // Sorting here is what RefreshAchievementList's grouping logic and the
                        // pop-up's tier order depend on.
                        Array.Sort(achievements, achievementComparer);
                    }

                    // Replaced on every successful response, unlike achievements, so claims and
                    // progress show up at once.
                    playerAchievements = response.playerAchievements;
                    RefreshAchievementList();

                    // A reward info object is present after a successful claim; the reward is
                    // shown and the profile is refreshed to pick up the new currency.
                    if (response.achievementRewardInfo != null)
                    {
                        mainMenuManager.ShowAchievementReward(response.achievementRewardInfo, false);
                        mainMenuManager.lobbyNetwork.UpdateProfile();
                    }

                    // Rebuilds an open pop-up so a claimed tier switches to its received state
                    // without reopening it.
                    if (achievementGroupWindowName != null)
                    {
                        ShowAchievementGroupWindow(achievementGroupWindowName);
                    }
                });
        }

        private bool IsAchievementReceived(Network.Responses.Lobby.AchievementDataResponse.Achievement achievement)
        {
            // A group "g" at tier 2 counts as received when the key "g_2" exists; the stored value
            // is not read.
            return playerAchievements.ContainsKey(achievement.group + "_" + achievement.tier);
        }

        private void RefreshAchievementList()
        {
            // Fraction of all achievements received, e.g. 30 received out of 120 gives 0.25 as the
            // scrollbar handle size.
            float percent = playerAchievements.Count / (float) achievements.Length;
            if (playerAchievements.Count == 0)
            {
                // With nothing received the handle is hidden instead of being drawn at zero size.
                achievementProgressScrollbar.handleRect.gameObject.SetActive(false);
            }
            else
            {
                // Small non-zero progress is raised to 0.018 so the handle stays visible, e.g. 1
                // of 200 gives 0.005, which becomes 0.018.
                if (percent < 0.018f)
                {
                    percent = 0.018f;
                }

                achievementProgressScrollbar.handleRect.gameObject.SetActive(true);
                
                achievementProgressScrollbar.size = percent;
            }

            achievementProgressPoints.Text = playerAchievements.Count + " / " + achievements.Length;

            float posY = 0;
            var contentCount = 0;

            // Builds one row per group in the current category, showing the first tier not yet
            // received or, when every tier is received, the last tier. Because of the sort, a
            // group's tiers arrive in ascending order.
            foreach (var achievement in achievements)
            {
                if (achievement.category != currentAchievementCategory)
                {
                    continue;
                }

                var needToUpdate = -1;
                var skipAchievement = false;
                // Searches only the rows already placed in this pass for a row of the same group;
                // needToUpdate records its index.
                for (var i = 0; i < contentCount; i++)
                {
                    var item = achievementItems[i];
                    if (item.group != achievement.group)
                    {
                        continue;
                    }

                    needToUpdate = i;

                    // The row holds a lower tier. If that tier is received, this higher tier
                    // replaces it; if not, the row keeps showing the lower, unfinished tier. E.g.
                    // with tiers 1, 2 and 3 and only tier 1 received, tier 2 replaces tier 1 and
                    // tier 3 is skipped.
                    if (item.tier < achievement.tier)
                    {
                        if (item.received)
                        {
                            break;
                        }

                        skipAchievement = true;
                        break;
                    }

                    // Case of a row tier equal to or above this one: an unreceived tier overwrites
                    // the row, while a received one is skipped.
                    if (!IsAchievementReceived(achievement))
                    {
                        break;
                    }

                    skipAchievement = true;
                    break;
                }

                if (skipAchievement)
                {
                    continue;
                }

                AchievementItem newAchievementItem;
                // A new group takes the next free row index; a replacement reuses the index of its
                // group's row, so it keeps that row's position.
                var newItemNeedToUpdateIndex = (needToUpdate < 0) ? contentCount : needToUpdate;
                if (newItemNeedToUpdateIndex >= achievementItems.Count)
                {
                    newAchievementItem = new AchievementItem(UnityEngine.Object.Instantiate(template, template.transform.parent, false),
                        this);
                    achievementItems.Add(newAchievementItem);
                }
                else
                {
                    newAchievementItem = achievementItems[newItemNeedToUpdateIndex];
                }

                // Only newly placed rows are positioned; each sits 9 units below the previous one,
                // e.g. rows 120 high land at y = 0, -129, -258.
                if (needToUpdate < 0)
                {
                    contentCount++;
                    newAchievementItem.gameObject.SetActive(true);

                    var rectTransform = (RectTransform) newAchievementItem.gameObject.transform;
                    rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, -posY);
                    posY += rectTransform.sizeDelta.y + 9f;
                }

                // Runs for replacements too, and sets the row's tier and received fields that
                // later achievements of the same group compare against.
                newAchievementItem.Refresh(mainMenuManager, achievement, IsAchievementReceived(achievement));
            }

            // Hides pooled rows beyond this category's group count, such as those left over from a
            // larger category.
            for (var i = contentCount; i < achievementItems.Count; i++)
            {
                achievementItems[i].gameObject.SetActive(false);
            }

            ((RectTransform) template.transform.parent).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Abs(posY));

            scrollRect.normalizedPosition = new Vector2(0f, 1f);

            //Reward available
            for(int i = 0; i < unclaimedRewards.Count; i++){
                unclaimedRewards[i] = false;
            } 
            
            bool tempRewards = false;

            foreach (var achievement in achievements)
            {
                // Skips achievements already received, and any achievement whose category is
                // already flagged, since one claimable achievement is enough for a badge.
                if (unclaimedRewards[(int) achievement.category] || IsAchievementReceived(achievement))
                {
                }
                else
                {
                    bool needReward = true;

                    // An achievement is claimable only when every game event's local count reaches
                    // its amount; an event with no local data counts as 0.
                    foreach (var gameEvent in achievement.gameEvents)
                    {
                        uint count = 0;
                        if (Main.GameEventManager.TryGetDataByName(gameEvent.name, out var data))
                        {
                            count = data.count;
                        }

                        if (count < gameEvent.amount)
                        {
                            needReward = false;
                            break;
                        }
                    }

                    if (needReward)
                    {
                        unclaimedRewards[(int) achievement.category] = true;
                        tempRewards = true;
                    }
                }
            }

            // The progress button's badge and its inactive twin follow the flag at index 3, so
            // exactly one of the two states is shown.
            achievementProgressRewardButton.transform.Find("NotificationImage").gameObject.SetActive(unclaimedRewards[3]);
            achievementProgressInactiveButton.SetActive(!unclaimedRewards[3]);

            // Each badge is found next to its tab's select frame, so these lines depend on the
            // array order set up in the constructor.
            categoryButtonSelectFrames[0].transform.parent.Find("NotificationImage").gameObject.SetActive(unclaimedRewards[0]);
            categoryButtonSelectFrames[1].transform.parent.Find("NotificationImage").gameObject.SetActive(unclaimedRewards[1]);
            categoryButtonSelectFrames[2].transform.parent.Find("NotificationImage").gameObject.SetActive(unclaimedRewards[2]);

            // Read by Show when choosing a starting tab, and exposed to other code as a
            // whole-window reward indicator.
            AchievementsRewardAvailable = tempRewards;
        }

        /// <summary>
        /// Orders by category, then by localized group name, then by tier, so the sort depends on
        /// the current language.
        /// </summary>
        private class AchievementComparer : IComparer<Network.Responses.Lobby.AchievementDataResponse.Achievement>
        {
            public int Compare(Network.Responses.Lobby.AchievementDataResponse.Achievement a,
                Network.Responses.Lobby.AchievementDataResponse.Achievement b)
            {
                // When each comparison yields -1, 0 or 1, the weights 100 and 10 let category
                // outrank the name and the name outrank tier, e.g. same category and name with
                // tiers 3 and 1 gives Sign(0 + 0 + 1) = 1.
                var result = a.category.CompareTo(b.category) * 100;

                var localizedA = LocalizationManager.GetLocalizedValue("achievement_" + a.group);
                var localizedB = LocalizationManager.GetLocalizedValue("achievement_" + b.group);

                return Math.Sign(result + localizedA.CompareTo(localizedB) * 10 + Math.Sign(a.tier - b.tier));
            }
        }

        /// <summary>
        /// One pop-up row for a single tier: a tier frame and image, a pooled list of game-event
        /// progress lines, and a claim, inactive or received state.
        /// </summary>
        private sealed class AchievementGroupItem
        {
            internal GameObject gameObject;
            private readonly AchievementsWindow achievementsWindow;
            internal RectTransform rectTransform;

            private readonly ITextMeshProUGUIAdapter name;
            private readonly Image tierImage;
            private readonly Image contentImage;

            private readonly GameObject gameEventTemplate;
            private readonly List<GameEvent> gameEvents = new List<GameEvent>();

            private readonly GameObject receiveRewardButtonObject;
            internal Button receiveRewardButton;
            private readonly GameObject inactiveRewardButtonObject;
            private readonly GameObject receivedRewardObject;

            /// <summary>
            /// Copied from the last Refresh so the claim button's handler sends the tier currently
            /// shown, not the one from when the row was created.
            /// </summary>
            private string group;
            private int tier;
            private bool received;

            /// <summary>
            /// One progress line inside a pop-up row, showing a game event's local count against
            /// the amount it needs.
            /// </summary>
            private sealed class GameEvent
            {
                internal GameObject gameObject;
                private readonly AchievementsWindow achievementsWindow;
                internal RectTransform rectTransform;

                private readonly ITextMeshProUGUIAdapter name;
                internal Scrollbar progresScrollbar;
                private readonly ITextMeshProUGUIAdapter progressPoints;

                internal GameEvent(GameObject gameObject, AchievementsWindow achievementsWindow)
                {
                    this.gameObject = gameObject;
                    this.achievementsWindow = achievementsWindow;
                    rectTransform = (RectTransform) gameObject.transform;

                    name = rectTransform.Find<ITextMeshProUGUIAdapter>("Name");
                    progresScrollbar = rectTransform.Find<Scrollbar>("ProgressBar");
                    progressPoints = progresScrollbar.transform.Find<ITextMeshProUGUIAdapter>("ProgressPoints");
                }

                internal void Refresh(Network.Responses.Lobby.AchievementDataResponse.Achievement.GameEvent gameEvent, bool received)
                {
                    if (Main.GameEventManager.TryGetDataByName(gameEvent.name, out GameEventManager.GameEvent data))
                    {
                        // The bar size is count divided by amount, e.g. 15 of 50 gives 0.3, and
                        // the label reads "15 / 50".
                        progresScrollbar.size = data.count / (float)gameEvent.amount;
                        progressPoints.Text = data.count + " / " + gameEvent.amount;
                    }
                    else
                    {
                        // An event with no local data is drawn as empty progress.
                        progresScrollbar.size = 0;
                        progressPoints.Text = "0 / " + gameEvent.amount;
                    }
                    
                    // Received tiers hide the bar and keep only the description text.
                    progresScrollbar.gameObject.SetActive(!received);
                    // The leading "<sprite=0>" is a TextMeshPro sprite tag that draws the first
                    // sprite of the text's sprite asset before the description.
                    name.Text = "<sprite=0>" + LocalizationManager.GetFormat(gameEvent.name + "_description",
                                    gameEvent.amount);
                }
            }

            internal AchievementGroupItem(GameObject gameObject, AchievementsWindow achievementsWindow)
            {
                this.gameObject = gameObject;
                this.achievementsWindow = achievementsWindow;
                rectTransform = (RectTransform) gameObject.transform;

                name = rectTransform.Find<ITextMeshProUGUIAdapter>("Name");
                tierImage = rectTransform.Find<Image>("Frame");
                contentImage = tierImage.transform.Find<Image>("Content");

                gameEventTemplate = rectTransform.Find("GameEvent").gameObject;
                // The event template is hidden so only cloned lines appear; its parent is this
                // row, and Refresh sizes that parent to the lines.
                gameEventTemplate.SetActive(false);
                
                receiveRewardButtonObject = rectTransform.Find("ReceiveRewardButton").gameObject;
                receiveRewardButton = receiveRewardButtonObject.GetComponent<Button>();
                inactiveRewardButtonObject = rectTransform.Find("InactiveRewardButton").gameObject;
                receivedRewardObject = rectTransform.Find("ReceivedReward").gameObject;

                // The handler reads the group and tier fields when clicked, so reused rows claim
                // whatever tier they were last refreshed with.
                receiveRewardButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    achievementsWindow.AchievementDataRequest(group, tier);
                });
            }

            /// <summary>
            /// Sets up the row for one tier and sizes the row to its content, never below minSize.
            /// The caller reads that size to place the next row, so this must run before
            /// positioning.
            /// </summary>
            internal void Refresh(Network.Responses.Lobby.AchievementDataResponse.Achievement achievement, float minSize, bool isReceived)
            {
                group = achievement.group;
                tier = achievement.tier;
                
                received = isReceived;

                name.Text = LocalizationManager.GetLocalizedValue("achievement_" + achievement.group) + " " +
                            RomanNumbers[achievement.tier];

                // The frame sprite comes from a Resources path ending in "Tier" plus the tier
                // number, and the content image comes from a path ending in the group name.
                tierImage.sprite = Resources.Load<Sprite>("UI/MainMenu/Achievements/Tiers/Tier" + achievement.tier);
                contentImage.sprite =
                    Resources.Load<Sprite>("UI/MainMenu/Achievements/Content/" + achievement.group);

                float posY = 0;
                var contentCount = 0;
                foreach (var gameEventData in achievement.gameEvents)
                {
                    GameEvent achievementGroupItem;
                    if (contentCount >= gameEvents.Count)
                    {
                        achievementGroupItem = new GameEvent(UnityEngine.Object.Instantiate(gameEventTemplate, gameEventTemplate.transform.parent, false),
                            achievementsWindow);
                        gameEvents.Add(achievementGroupItem);
                    }
                    else
                    {
                        achievementGroupItem = gameEvents[contentCount];
                    }
                    
                    achievementGroupItem.Refresh(gameEventData, received);
                    achievementGroupItem.gameObject.SetActive(true);

                    RectTransform rectTransform = achievementGroupItem.gameObject.transform as RectTransform;
                    // Event lines are 70 high for received tiers and 120 otherwise, starting 60
                    // below the row top with a 10 gap, e.g. two unreceived lines sit at -60 and
                    // -190.
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (isReceived ? 70 : 120));
                    rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, -60f - posY);
                    posY += rectTransform.sizeDelta.y + 10;
                    
                    contentCount++;
                }

                for (var i = contentCount; i < gameEvents.Count; i++)
                {
                    gameEvents[i].gameObject.SetActive(false);
                }

                RectTransform contentParentRectTransform = gameEventTemplate.transform.parent as RectTransform;
                if (contentCount > 0)
                {
                    // Recomputes the height from the last line's bottom, e.g. -190 - 120 gives
                    // 310, without the trailing gap added inside the loop.
                    posY = gameEvents[contentCount - 1].rectTransform.anchoredPosition.y - gameEvents[contentCount - 1].rectTransform.sizeDelta.y;
                    posY = Mathf.Abs(posY);
                }

                // Short content takes the minimum height, e.g. one received line ends at 130 and
                // is raised to 150; taller content gets 10 units of padding, so 310 becomes 320.
                if (posY < minSize)
                {
                    posY = minSize;
                }
                else
                {
                    posY += 10f;
                }
                
                contentParentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, posY);

                // Received tiers show only the received badge; no claim check is needed.
                if (isReceived)
                {
                    receiveRewardButtonObject.SetActive(false);
                    inactiveRewardButtonObject.SetActive(false);
                    receivedRewardObject.SetActive(true);
                    return;
                }
                
                var needReward = true;

                // Claimable when every game event's local count reaches its amount; missing data
                // counts as 0 and blocks the claim.
                foreach (var gameEvent in achievement.gameEvents)
                {
                    var count = 0u;
                    if (Main.GameEventManager.TryGetDataByName(gameEvent.name, out GameEventManager.GameEvent data))
                    {
                        count = data.count;
                    }

                    if (count >= gameEvent.amount)
                    {
                        continue;
                    }

                    needReward = false;
                    break;
                }

                // Exactly one of the claim and inactive buttons is shown for tiers not yet
                // received.
                receiveRewardButtonObject.SetActive(needReward);
                inactiveRewardButtonObject.SetActive(!needReward);
                receivedRewardObject.SetActive(false);
            }
        }

        /// <summary>
        /// One row of the main list, standing for a group at the tier chosen by
        /// RefreshAchievementList; clicking the row opens that group's pop-up.
        /// </summary>
        private sealed class AchievementItem
        {
            internal GameObject gameObject;
            
            private readonly ITextMeshProUGUIAdapter name;
            private readonly ITextMeshProUGUIAdapter description;
            private readonly Image tierImage;
            private readonly Image contentImage;
            /// <summary>
            /// Holds the markers "Tier0" to "Tier5", the same range RomanNumbers covers; Refresh
            /// shows the one matching the row's tier.
            /// </summary>
            private readonly GameObject[] tiers = new GameObject[6];
            private readonly ITextMeshProUGUIAdapter reward;
            private readonly GameObject rewardIcon;
            private readonly GameObject receiveRewardButtonObject;
            internal Button receiveRewardButton;
            private readonly GameObject inactiveRewardButtonObject;
            private readonly GameObject receivedRewardObject;

            /// <summary>
            /// Read by RefreshAchievementList to decide whether a later tier of the same group
            /// replaces this row, and by the claim handler to choose what to claim.
            /// </summary>
            internal string group;
            internal int tier;
            internal bool received;

            internal AchievementItem(GameObject gameObject, AchievementsWindow achievementsWindow)
            {
                this.gameObject = gameObject;

                Transform thisTransform = gameObject.transform;

                name = thisTransform.Find<ITextMeshProUGUIAdapter>("Name");
                description = thisTransform.Find<ITextMeshProUGUIAdapter>("Description");

                tierImage = thisTransform.Find<Image>("Frame");
                contentImage = tierImage.transform.Find<Image>("Content");

                reward = thisTransform.Find<ITextMeshProUGUIAdapter>("Reward");
                rewardIcon = thisTransform.Find("RewardIcon").gameObject;

                receiveRewardButtonObject = thisTransform.Find("ReceiveRewardButton").gameObject;
                receiveRewardButton = receiveRewardButtonObject.GetComponent<Button>();
                inactiveRewardButtonObject = thisTransform.Find("InactiveRewardButton").gameObject;
                // Sends a claim for the tier shown at the moment of the click, through the same
                // single-request path as plain data fetches.
                receiveRewardButton.onClick.AddListener(() =>
                {
                    achievementsWindow.AchievementDataRequest(group, tier);
                });
                receivedRewardObject = thisTransform.Find("ReceivedReward").gameObject;

                for (var i = 0; i < tiers.Length; i++)
                {
                    tiers[i] = thisTransform.Find("Tier" + i).gameObject;
                }

                // The row itself is a button, so clicks outside the claim button open the group
                // pop-up.
                gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    achievementsWindow.AchievementItemClicked(this);
                });
            }

            internal void Refresh(MainMenuManager mainMenuManager,
                Network.Responses.Lobby.AchievementDataResponse.Achievement achievement, bool isReceived)
            {
                group = achievement.group;
                tier = achievement.tier;

                received = isReceived;

                name.Text = LocalizationManager.GetLocalizedValue("achievement_" + achievement.group) + " " +
                            RomanNumbers[achievement.tier];

                // Tiers with several game events use the group's own description; a single event
                // uses that event's description with its amount filled in.
                if (achievement.gameEvents.Length > 1)
                {
                    description.Text = LocalizationManager.GetLocalizedValue(achievement.group + "_description");
                }
                else
                {
                    description.Text = LocalizationManager.GetFormat(achievement.gameEvents[0].name + "_description",
                        achievement.gameEvents[0].amount);
                }

                tierImage.sprite = Resources.Load<Sprite>("UI/MainMenu/Achievements/Tiers/Tier" + achievement.tier);
                contentImage.sprite =
                    Resources.Load<Sprite>("UI/MainMenu/Achievements/Content/" + achievement.group);

                // Received rows hide every tier marker, both claim buttons and the reward amount,
                // leaving only the received badge.
                if (received)
                {
                    for (var i = 0; i < tiers.Length; i++)
                    {
                        tiers[i].SetActive(false);
                    }

                    receiveRewardButtonObject.SetActive(false);
                    inactiveRewardButtonObject.SetActive(false);
                    receivedRewardObject.SetActive(true);
                    rewardIcon.SetActive(false);
                    reward.Text = "";
                    return;
                }

                for (var i = 0; i < tiers.Length; i++)
                {
                    // Shows only the marker whose index equals the tier, e.g. tier 3 turns on
                    // "Tier3".
                    tiers[i].SetActive(i == achievement.tier);
                }

                var needReward = true;

                // Uses the same claimable test as the pop-up rows and the badge logic in
                // RefreshAchievementList, so a row's button agrees with its category badge.
                foreach (var gameEvent in achievement.gameEvents)
                {
                    var count = 0u;
                    if (Main.GameEventManager.TryGetDataByName(gameEvent.name, out GameEventManager.GameEvent data))
                    {
                        count = data.count;
                    }

                    if (count >= gameEvent.amount)
                    {
                        continue;
                    }

                    needReward = false;
                    break;
                }

                receiveRewardButtonObject.SetActive(needReward);
                inactiveRewardButtonObject.SetActive(!needReward);
                receivedRewardObject.SetActive(false);
                rewardIcon.SetActive(true);
                // Shows only the first currency reward's quantity, e.g. a quantity of 50 reads
                // "+50".
                reward.Text = "+" + achievement.currencyRewards[0].quantity;
            }
        }
    }
}
