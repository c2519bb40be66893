/*
 * Shows the post-match reward window: three reward cards (place, kills, lifetime), a silver total,
 * and continue, back and rewarded-ad buttons. Init fills the cards from the match result, reports
 * gold stars to the lobby network, splits rewards into real and displayed amounts by VIP status,
 * and passes card-specific data to the subclassed cards. Show starts a staggered reveal that
 * Update advances card by card, revealing the buttons at the end; pressing continue during the
 * reveal skips it instead. A completed rewarded ad animates the silver label to double and marks
 * the claim as ad-boosted.
 */
using GameClient.UI.MainMenu;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Client.Game;
using Client.Advertisements;

namespace Client.MainMenu.UI.MatchResultView
{
    class MatchResultView : MenuView
	{
		private readonly MainMenuManager mainMenuManager;
		private ITextMeshProUGUIAdapter totalRewardLabel;
		private readonly ITextMeshProUGUIAdapter totalRewardWithAdvertisementLabel;

		private readonly Button[] continueButtons;
		private Button advertisementButton;

		private const float leagueBarAnimDelay = 1f;

		private bool showAnimPlaying;
		private const float animsDelay = 0.3f;
		private float nextAnimTime;
		private float startDelay;

		private int advertisementReward;
		private float advertisementDoubleTimer;
		private bool adsReward = false;

		public event System.Action OnContinueClick;

		private enum RewardSource
		{
			Kills,
			Place,
			LifeTime,
			Count
		}

		/// <summary>
		/// Indexed by RewardSource with Count as the size; Init also uses literal indices 0, 1 and
		/// 2, matching Kills, Place and LifeTime.
		/// </summary>
		private RewardCard[] rewardCards = new RewardCard[(int)RewardSource.Count];
		private Animation rewardButtonAnimation;
        private CanvasGroup canvasGroup;

        public MatchResultView(MainMenuManager mainMenuManager, Transform parent)
            : base(parent, "Prefabs/UI/MainMenu/MatchResultView")
		{
			this.mainMenuManager = mainMenuManager;
            rewardCards[(int)RewardSource.Place] = this.Transform.FindChildComponent<RewardCard>("WindowBg/PlaceCard");
			rewardCards[(int) RewardSource.Kills] = this.Transform.FindChildComponent<RewardCard>("WindowBg/KillsCard");
			rewardCards[(int) RewardSource.LifeTime] = this.Transform.FindChildComponent<RewardCard>("WindowBg/TimeCard");

			totalRewardLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("WindowBg/DefaultRewardButton/TotalSilverLabel");
			totalRewardWithAdvertisementLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("WindowBg/AdvertisementRewardButton/TotalSilverLabel");
			rewardButtonAnimation = Transform.FindChildComponent<Animation>("WindowBg");

            // Index 0 claims the reward; index 1 (Back) only skips the reveal.
            continueButtons = new Button[2];
            continueButtons[0] = Transform.FindChildComponent<Button>("WindowBg/DefaultRewardButton");
            continueButtons[0].onClick.AddListener(() => PressContinueButton(false));
			continueButtons[1] = Transform.FindChildComponent<Button>("Back");
			continueButtons[1].onClick.AddListener(() => PressContinueButton(true));

            advertisementButton = Transform.FindChildComponent<Button>("WindowBg/AdvertisementRewardButton");
            advertisementButton.onClick.AddListener(OnAdvertisementRewardClicked);

            HideAnimName = "HideMenuAlpha";

            canvasGroup = Transform.GetComponent<CanvasGroup>();
        }

		public void Init(CharacterType characterType, MatchResultInfo matchResultInfo, Lobby.CharLevel.ProfileLevelInfo profileLevelInfo, Lobby.CharLevel.LevelsInfo levelsInfo, bool vipActive)
		{
            adsReward = false;
			// Starting above 2 keeps the doubling in Update off until a finished ad resets the
			// timer to 0.
			advertisementDoubleTimer = 10f;

			// Cards are reset here only when the kills card object is active.
			if (rewardCards[(int)RewardSource.Kills].gameObject.activeSelf)
			{
				Reset();
			}

            // The buttons stay hidden until UpdateEnableAnim has played every card.
            continueButtons[0].gameObject.SetActive(false);
			advertisementButton.gameObject.SetActive(false);

			startDelay = 0.5f;

			for (int i = 0; i < (int)RewardSource.Count; i++)
			{
				rewardCards[i].IsVIPActive = vipActive;
			}

			// Each SetScore returning true adds one gold star; the sum is sent once, and only when
			// above zero.
			int goldStars = 0;
			if (rewardCards[1].SetScore(matchResultInfo.place))
			{
				goldStars++;
			}

			if (rewardCards[0].SetScore(matchResultInfo.killsCount))
			{
				goldStars++;
			}

			if (rewardCards[2].SetScore((int)matchResultInfo.lifeTime))
			{
				goldStars++;
			}

			if (goldStars > 0)
			{
				mainMenuManager.lobbyNetwork.IncrementGoldStars(goldStars);
			}

			SetRatingRewards(matchResultInfo.receivedRating);

			SetExperienceRewards(matchResultInfo.experienceInfo, matchResultInfo.receivedExp);

			// Silver is set only when the reward and its currency list exist.
			if (matchResultInfo.reward != null && matchResultInfo.reward.currencies != null)
			{
				SetSilverRewards(matchResultInfo.reward.currencies);
			}

			rewardButtonAnimation.Stop();
			rewardButtonAnimation.Play("AdvertisementDefault");
			advertisementButton.interactable = true;

			if (rewardCards[1] is PlaceRewardCard placeCard)
			{
                placeCard.SetRatingObjects(mainMenuManager.lobbyNetwork.LocalProfile.ratingSystemInfo, matchResultInfo.receivedRating);
                placeCard.SetMatchResultView(this);
			}

			if (rewardCards[2] is TimeRewardCard timeCard)
			{
				timeCard.SetLevelObjects(characterType, profileLevelInfo, levelsInfo, matchResultInfo.receivedExp);
				timeCard.SetMatchResultView(this);
			}

			if (rewardCards[0] is KillsRewardCard killsCard)
			{
				killsCard.Set(mainMenuManager.lobbyNetwork);
			}
		}

		public void Update()
		{
			if(!IsVisible)
			{
				return;
			}

			UpdateEnableAnim();

			advertisementDoubleTimer += Time.deltaTime;
			// Lerps the label from the reward to twice the reward over the first second, e.g. 120
			// at 0.5 s shows 180; after 1 s the clamp holds it at double until updates stop at 2
			// s.
			if (advertisementDoubleTimer < 2f)
			{
				totalRewardLabel.Text = ((int) Mathf.Lerp(advertisementReward, advertisementReward * 2, Mathf.Clamp01(advertisementDoubleTimer))).ToString();
			}
		}

        public override void Show()
		{
			if(IsVisible)
			{
				return;
			}

            enabled = true;

            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;

            // The reveal starts only when the first card reports it is ready.
            if (rewardCards[0].ReadyForAnim)
			{
				PlayEnableAnim();
            }
        }


        public override void Hide()
        {
            Hide(true);
        }

		public void Hide(bool reset)
		{
            if (!IsVisible)
			{
				return;
			}

            enabled = false;

            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;

            // Cards are reset only when asked, but particles on cards implementing
            // IParticlesDisabler are hidden either way.
            for (int i = 0; i < rewardCards.Length; i++) 
			{
				if (reset)
				{
					rewardCards[i].Reset();
				}

				if (rewardCards[i] is IParticlesDisabler particlesDisabler)
				{
					particlesDisabler.HideParticles();
				}
			}
		}

		public void PressContinueButton(bool skipOnly)
		{
			// During the reveal any button skips instead of claiming.
			if (showAnimPlaying)
			{
				Skip();
				return;
			}

			if (!skipOnly)
			{
				// Claims the currency with the ad flag, then notifies listeners.
				mainMenuManager.lobbyNetwork.ReceiveCharacterCurrencyResources(adsReward, null);
				OnContinueClick?.Invoke();
			}
		}

		private void SetSilverRewards(RewardInfo.VirtualGood[] currencies)
		{
			int silverReward = 0;
			for (int i = 0; i < currencies.Length; i++)
			{
				var vgood = currencies[i];
				silverReward += (int) vgood.quantity;
			}

            RewardCard rewardCard = rewardCards[0];

			bool vipActive = rewardCard.IsVIPActive;
			// A multiplier of 0 is treated as 1.
			var multiplier = VIPStatusInfo.SilverMultiplier == 0 ? 1 : VIPStatusInfo.SilverMultiplier;

			// With VIP active the summed silver already includes the bonus, so real = silver /
			// multiplier and shown = silver; without VIP, real = silver and shown = silver ×
			// multiplier. For 300 and multiplier 2: VIP gives 150/300, non-VIP gives 300/600.
			int realReward = (int) (vipActive ? silverReward / multiplier : silverReward);
			int showingToPlayerReward = (int) (vipActive ? silverReward : silverReward * multiplier);
			rewardCard.SetReward(realReward, showingToPlayerReward);

			// The total label shows the raw sum, and the ad button shows twice that.
			totalRewardLabel.Text = silverReward.ToString();
			advertisementReward = silverReward;
			totalRewardWithAdvertisementLabel.Text = (advertisementReward * 2).ToString();
		}

		private void SetExperienceRewards(ExperienceRewardsInfo info, int receivedExp)
		{
			// Without experience rewards the lifetime card keeps its current reward.
			if (info.rewards == null)
				return;

			int expReward = 0;
			foreach (var rewardInfo in info.rewards)
			{
				expReward += rewardInfo.expCount;
			}

            RewardCard card = rewardCards[2];

			bool vipActive = card.IsVIPActive;
			var multiplier = VIPStatusInfo.ExperienceMultiplier == 0 ? 1 : VIPStatusInfo.ExperienceMultiplier;

			int realReward = (int) (vipActive ? expReward / multiplier : expReward);
			int showingToPlayerReward = (int) (vipActive ? expReward : expReward * multiplier);
			card.SetReward(realReward, showingToPlayerReward);
		}

		private void SetRatingRewards(int receivedRating)
        {
            var card = this.rewardCards[1];

            bool vipActive = card.IsVIPActive;
            // Rating uses the same real/shown split, with the experience multiplier.
            var multiplier = VIPStatusInfo.ExperienceMultiplier == 0 ? 1 : VIPStatusInfo.ExperienceMultiplier;

            int realReward = (int)(vipActive ? receivedRating / multiplier : receivedRating);
            int showingToPlayerReward = (int)(vipActive ? receivedRating : receivedRating * multiplier);
            card.SetReward(realReward, showingToPlayerReward);
        }

        private void OnAdvertisementRewardClicked()
		{
			if(Main.AdvertisementProvider.IsRewardedAvailable)
			{
				Main.AdvertisementProvider.ShowRewarded(result =>
				{
					Main.SendToAnalyticsAdvertisementShowResult(true, result, nameof(MatchResultView));
					// A finished ad locks the button, restarts the doubling timer and flags the
					// reward; failure or unavailability shows the error window instead.
					if(result == AdvertisementShowResult.Finished)
					{
						advertisementButton.interactable = false;
						rewardButtonAnimation.Play("AdvertisementDouble");
						advertisementDoubleTimer = 0;
						adsReward = true;
					}
					else if(result == AdvertisementShowResult.Failed || result == AdvertisementShowResult.Unavailable)
					{
						mainMenuManager.advertisementErrorWindow.Show();
					}
				});
			}
			else
			{
				mainMenuManager.advertisementErrorWindow.Show();
				Main.SendToAnalyticsAdvertisementShowResult(true, AdvertisementShowResult.Unavailable, nameof(MatchResultView));
			}
		}

		private void PlayEnableAnim()
		{
			// The first card waits startDelay before it plays.
			nextAnimTime = Time.time + startDelay;
			showAnimPlaying = true;
		}

		private void UpdateEnableAnim()
		{
			if (!showAnimPlaying) return;
			if(Time.time < nextAnimTime) return;

			// Each pass walks the cards from the first; a card returning false ends the pass and
			// schedules the next one 0.3 s later, and the buttons appear only when every card
			// returns true.
			foreach (var card in rewardCards)
			{
				if (!card.PlayAnim())
				{
					nextAnimTime = Time.time + animsDelay;
					return;
				}
			}

			continueButtons[0].gameObject.SetActive(true);
			advertisementButton.gameObject.SetActive(true);
			showAnimPlaying = false;
		}

		private void Skip()
		{
			for(int i = 0; i < rewardCards.Length; i++)
			{
				// Stops at the first card whose Skip returns false.
				if(!rewardCards[i].Skip()) return;
			}
		}

		private void Reset()
		{
			foreach(var rewardCard in this.rewardCards)
			{
				rewardCard.Reset();
			}
		}
    }
}
