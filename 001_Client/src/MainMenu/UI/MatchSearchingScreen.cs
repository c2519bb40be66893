/*
 * Runs the matchmaking panel of the main menu: a state machine moves it between Idle, Searching
 * and MatchFound, swapping animation groups and showing only the start or the cancel button that
 * fits. While searching, Update counts down a timer and shows a simulated count of found players
 * that only grows, until the static finishState switches it to the full count. The same panel
 * shows a daily-activity bar with chest markers and a collapsible quest list, fed from
 * mainMenuManager.activityWindow. Init must run before Show, the State setter or the first Update,
 * since they use the manager and the child components it looks up. Clicks on the two buttons are
 * only forwarded through the two events.
 */
using Client.MonoBehaviours;
using Client.UI;
using Client.Lobby.CharCustomization;
using Client.Game;
using Client.Lobby.Character;
using UnityEngine;
using UnityEngine.UI;
using Client.MainMenu.UI.CharacterCustomization;
using System;
using System.Collections.Generic;
using Client.Network.Responses.Lobby;
using System.Linq;

namespace Client.MainMenu.UI
{
	class MatchSearchingScreen : MonoBehaviour, IMenuView
	{
		public bool Enabled => enabled;
		public enum ScreenState
		{
			Idle,
			Searching,
			MatchFound
		}
		ITextMeshProUGUIAdapter timeLabel;
		Slider playersFoundSlider;
		[SerializeField]
		AnimationInfo mainAnimInfo;
		[SerializeField]
		AnimationInfo[] idleStateAnimations;
		[SerializeField]
		AnimationInfo[] searchingAnimations;
		[SerializeField]
		AnimationInfo[] foundAnimations;
		[SerializeField]
		Button startSearchingButton;
		[SerializeField]
		Button cancelSearchingButton;
		[SerializeField]
		SkinInfoView skinInfo;
		[SerializeField]
		CanvasGroup disabledOnSearching;

		float nextFakeStepTimer = 1f;
		ITextMeshProUGUIAdapter playersFoundCounterText;
		ITextMeshProUGUIAdapter timerLabel;
		MapButton mapButton;

		int lastZoneId = -1;
		/// <summary>
		/// Hides the inherited Behaviour.enabled, so this flag only tracks Show and Hide; Unity
		/// still calls Update while it is false.
		/// </summary>
		bool enabled;
		float searchTime;
		int labelTime;
		/// <summary>
		/// Static, so it is shared by every instance; while true and Searching, Update pins the
		/// counter and slider to the full player count.
		/// </summary>
		public static bool finishState = false;
		int fakePlayersCount;
		float showDelayTimer;
		public event Action OnSearchButtonClick;
		public event Action OnCancelSearchingClick;

		public const float MatchmakingDelay = 1f;

		ITextMeshProUGUIAdapter[] mapLabelTexts;
		GameObject[] mapLabelMarkers;

		bool openButtonActive = false;
		bool stateInited = false;
		ScreenState state;

		public ScreenState State
		{
			get => state;
			set
			{
				// The first assignment always runs, even when the value matches, so the initial
				// state's animations play. Otherwise the old state's group is hidden before the
				// new one is shown. For example, Searching to MatchFound hides
				// searchingAnimations, shows foundAnimations and zeroes the timers.
				if (stateInited && state == value) return;

				switch (state)
				{
					case ScreenState.Idle:
						PlayHideAnimations(idleStateAnimations);
						break;
					case ScreenState.Searching:
						PlayHideAnimations(searchingAnimations);
						break;
					case ScreenState.MatchFound:
						PlayHideAnimations(foundAnimations);
						break;
				}

				switch (value)
				{
					case ScreenState.Idle:
						PlayShowAnimations(idleStateAnimations);
						break;
					case ScreenState.Searching:
						PlayShowAnimations(searchingAnimations);
						// Entering Searching restarts the simulated count, the slider and the
						// clocks that Update advances.
						fakePlayersCount = 0;
						playersFoundSlider.value = 0;
						showDelayTimer = 0;
						labelTime = 0;
						searchTime = 0;
						break;
					case ScreenState.MatchFound:
						PlayShowAnimations(foundAnimations);
						showDelayTimer = 0;
						labelTime = 0;
						searchTime = 0;
						break;
				}

				state = value;
				stateInited = true;
				SetButtons();
			}
		}
		MainMenuManager mainMenuManager;

		internal RectTransform QuestListRectTransform { get; private set; }
		internal float QuestListDefaultHeight { get; private set; }
		internal RectTransform QuestListContentRectTransform { get; private set; }
		internal ScrollRect QuestScrollRect { get; private set; }
		Scrollbar dailyActivityProgressBar;

		internal bool needUpdate;
		/// <summary>
		/// One chest marker on the daily-activity bar. It is placed along the bar's parent width in
		/// proportion to the points the chest needs.
		/// </summary>
		class ChestItem
		{
			internal readonly GameObject gameObject;

			readonly Image chestImage;
			readonly GameObject receivedIconObject;
			readonly Image chestGlowImage;
			readonly Animator chestGlowAnimator;

			float percentPos;

			internal ChestItem(GameObject gameObject)
			{
				this.gameObject = gameObject;

				chestImage = gameObject.GetComponent<Image>();
				receivedIconObject = gameObject.transform.Find("ReceivedIcon").gameObject;
				chestGlowImage = gameObject.transform.Find<Image>("Glow");
				chestGlowAnimator = chestGlowImage.GetComponent<Animator>();
			}

			internal void Refresh(QuestDataResponse.PlayerQuestData.Chest chest, QuestDataResponse.QuestReward questReward, QuestDataResponse.PlayerQuestData playerQuestData)
			{
				// Points are mapped onto a 0 to 200 scale. A chest needing 100 points sits at 0.5
				// of the parent width.
				percentPos = questReward.needPointsToReceive / 200f;
				UpdatePosition();

				chestImage.sprite = Resources.Load<Sprite>("UI/ChestIcons/" + chest.name);
				chestGlowImage.sprite = Resources.Load<Sprite>("UI/ChestIcons/" + chest.name + "_glow");
				receivedIconObject.SetActive(chest.received);
				// Glow is on only for a chest that is not yet received and whose required points
				// the player has already reached.
				chestGlowAnimator.SetBool("Enabled", !chest.received && !(playerQuestData.dailyActivityPoints < questReward.needPointsToReceive));
			}

			/// <summary>
			/// Called every frame from Update while the bar is active, so markers follow changes in
			/// the parent's width.
			/// </summary>
			internal void UpdatePosition()
			{
				var rect = (RectTransform)gameObject.transform;
				var width = ((RectTransform)rect.parent).rect.width;
				rect.anchoredPosition = new Vector2(percentPos * width, 0);
			}
		}
		List<ChestItem> chestItems = new List<ChestItem>(6);
		Animation questListAnimation;
		bool questListEnabled = false;
		RectTransform buttonImageRectTransform;

		public void Show()
		{
			if (enabled) return;
			if (!gameObject.activeSelf) gameObject.SetActive(true);
			enabled = true;
			// Assigns the field directly, not through the setter. No hide animation plays for the
			// earlier state, and stateInited stays as it was.
			state = ScreenState.Idle;

			// Scrolls the quest list back to its top.
			mainMenuManager.matchSearchingScreen.QuestScrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);
			mainAnimInfo.animation.Play(mainAnimInfo.showAnimName);
			PlayShowAnimations(idleStateAnimations);
			SetButtons();
		}

		public void Hide()
		{
			if (!enabled) return;
			enabled = false;
			mainAnimInfo.animation.Play(mainAnimInfo.hideAnimName);
			// Any state other than Searching, MatchFound included, hides the idle group here.
			if (state == ScreenState.Searching)
				PlayHideAnimations(searchingAnimations);
			else
				PlayHideAnimations(idleStateAnimations);
			playersFoundCounterText.Enabled = false;
			fakePlayersCount = 0;
			SetButtons();
		}

		public void SetSuccessState()
		{
			var count = Settings.Instance.totalPlayerCount;
			playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", count, count);
		}

		public void SetSkinInfo(SkinItemData skinItemData, CharacterType characterType, CharactersUpgradeData charactersUpgradeData)
		{
			skinInfo.SetSkinData(skinItemData, characterType, charactersUpgradeData);
		}

		private void Update()
		{
			bool openActive = openButtonActive;
			// needUpdate stays set until RefreshProgressBar finds quest data, so the refresh is
			// retried each frame while the bar is active.
			if (needUpdate)
			{
				if (openActive)
					RefreshProgressBar();
			}

			if (openActive)
			{
				foreach (ChestItem chestItem in chestItems)
				{
					if (chestItem.gameObject.activeSelf)
						chestItem.UpdatePosition();
				}
			}

			int curId = MapButton.ZoneId;
			// lastZoneId starts at -1, so the first Update paints the labels unless ZoneId is
			// itself -1. Label index ZoneId - 1 turns white and shows its marker, and every other
			// label is greyed.
			if (lastZoneId != curId)
			{
				lastZoneId = curId;
				for (int i = 0; i < mapLabelTexts.Length; i++)
				{
					mapLabelTexts[i].Color = i == lastZoneId - 1 ? Color.white : new Color(0.75f, 0.75f, 0.75f, 1);
					mapLabelMarkers[i].SetActive(i == lastZoneId - 1);
				}
			}

			if (state != ScreenState.Searching)
				return;

			showDelayTimer += Time.deltaTime;
			searchTime += Time.deltaTime;
			nextFakeStepTimer -= Time.deltaTime;
			float matchMakingTime;

			// Players with fewer than three played matches get the tutorial matchmaking time.
			if (mainMenuManager.lobbyNetwork.PlayedMatchCount < 3)
				matchMakingTime = Settings.Instance.tutorMatchMakingTime;
			else
				matchMakingTime = Settings.Instance.matchMakingTime;

			// Whole seconds left. With a 10 s time and searchTime 3.4, intTime is 7. It goes
			// negative once the time runs out.
			int intTime = (int)matchMakingTime - (int)searchTime;
			if (labelTime != intTime)
			{
				labelTime = intTime;

				// The counter is held at 0 for the first second after the time runs out. From -2
				// on, for example 12.1 s into a 10 s search, the connection label replaces it.
				if (labelTime > -2)
				{
					int timeForShow = labelTime;
					if (timeForShow < 0)
						timeForShow = 0;

					timerLabel.Text = timeForShow.ToString();
					timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingTimerLabel");
				}
				else
				{
					timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingConnectionLabel");
				}
			}

			{
				if (!finishState)
				{
					if (nextFakeStepTimer < 0)
					{
						int players = 0;
						int playerCount = Settings.Instance.totalPlayerCount;
						// Eases out as 1-(1-t)^2. With 10 players at t = 0.5 this gives 0.75 and a
						// target of 7.
						float checkValue = Mathf.Clamp01(searchTime / matchMakingTime);
						checkValue = -(1 - checkValue) * (1 - checkValue) + 1;
						players = (int)(checkValue * playerCount);

						int playerCountDif = Mathf.Max(0, players - fakePlayersCount);
						// From a current 2 and a target of 7, dif is 5, so the integer range -2 to
						// 7 (max exclusive) adds -2..6. The Max then keeps the count from going
						// down.
						int playersAfterRnd = Mathf.Max(fakePlayersCount, fakePlayersCount + UnityEngine.Random.Range(-playerCountDif / 2, playerCountDif + 2));
						// The count stays between 1 and playerCount - 1; only the finishState
						// branch shows a full lobby.
						playersAfterRnd = Mathf.Clamp(playersAfterRnd, 1, playerCount - 1);

						playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", playersAfterRnd, playerCount);
						playersFoundCounterText.Enabled = true;

						fakePlayersCount = playersAfterRnd;
						playersFoundSlider.value = fakePlayersCount;

						float overallFakeStepTime = matchMakingTime / Settings.Instance.totalPlayerCount;
						// The next step comes after a random delay from 0.2 s up to three average
						// steps. With 10 s and 10 players, that is up to 3 s.
						nextFakeStepTimer = UnityEngine.Random.Range(0.2f, overallFakeStepTime * 3f);
					}
				}
				else
				{
					int playerCount = Settings.Instance.totalPlayerCount;
					playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", playerCount, playerCount);
					playersFoundCounterText.Enabled = true;
					playersFoundSlider.value = playerCount;
				}
			}
		}

		public void SetPlayButtonInteractable(bool interactable)
		{
			startSearchingButton.interactable = interactable;
		}

		private void RefreshProgressBar()
		{
			// Returns before clearing needUpdate when quest data has not arrived yet.
			if (!mainMenuManager.activityWindow.PlayerQuestDataReceived) return;

			needUpdate = false;
			var playerQuestData = mainMenuManager.activityWindow.PlayerQuestData;
			for (int i = 0; i < playerQuestData.dailyRewardChests.Length; i++)
			{
				ChestItem item;
				// A chest beyond the existing items is cloned from the "Chest" template under the
				// same parent. Init deactivates that template, so each clone is activated here.
				if (i >= chestItems.Count)
				{
					var originalChestCellObject = dailyActivityProgressBar.transform.Find("Chest").gameObject;
					item = new ChestItem(UnityEngine.Object.Instantiate(originalChestCellObject, originalChestCellObject.transform.parent, false));

					chestItems.Add(item);
				}
				else
				{
					item = chestItems[i];
				}
				item.gameObject.SetActive(true);

				var chest = playerQuestData.dailyRewardChests[i];
				item.Refresh(chest, mainMenuManager.activityWindow.GetQuestReward(chest.name), playerQuestData);
			}

			// Uses the same 0 to 200 scale as the chest positions.
			dailyActivityProgressBar.size = playerQuestData.dailyActivityPoints / 200f;
		}

		public void SetOpenButtonActive(bool active)
		{
			if (active == openButtonActive) return;

			// Activating forces an immediate refresh. Deactivating collapses the quest list if it
			// is open.
			if (active)
			{
				needUpdate = true;
				RefreshProgressBar();
			}
			else if (questListEnabled)
			{
				questListEnabled = false;
				questListAnimation.Play("QuestListHide");
			}
			openButtonActive = active;
			SetButtons();
		}

		internal void Init(MainMenuManager mgr)
		{
			mainMenuManager = mgr;
			var questView = transform.Find("MapButtonContainer/QuestView");

			dailyActivityProgressBar = questView.Find<Scrollbar>("DailyActivityProgressBar");

			QuestListRectTransform = (RectTransform)transform.Find("MapButtonContainer/QuestList");
			QuestListDefaultHeight = QuestListRectTransform.sizeDelta.y;

			QuestScrollRect = QuestListRectTransform.Find<ScrollRect>("QuestScrollView");
			QuestListContentRectTransform = (RectTransform)QuestScrollRect.transform.Find("Viewport/Content");

			questListAnimation = QuestListRectTransform.GetComponent<Animation>();
			buttonImageRectTransform = (RectTransform)questView.Find("Image/Image");

			// The quest header toggles the list and rotates its arrow image -90 degrees while the
			// list is open.
			questView.GetComponent<Button>().onClick.AddListener(delegate {
				if (questListEnabled)
				{
					questListEnabled = false;
					questListAnimation.Play("QuestListHide");
					buttonImageRectTransform.localRotation = Quaternion.Euler(0, 0, 0);
				}
				else
				{
					questListEnabled = true;
					questListAnimation.Play("QuestListShow");
					buttonImageRectTransform.localRotation = Quaternion.Euler(0, 0, -90.0f);
				}
			});
			dailyActivityProgressBar.transform.Find("Chest").gameObject.SetActive(false);

			SetButtons();
			mapButton = transform.FindChildComponent<MapButton>("MapButtonContainer/MapButton");

			var timerTransform = transform.Find("Timer");

			timeLabel = timerTransform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeLabel");
			timerLabel = timerTransform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeCounter");

			timerLabel.Text = "";

			playersFoundCounterText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundCounter");
			playersFoundSlider = transform.FindChildComponent<Slider>("Slider");
			playersFoundSlider.maxValue = Settings.Instance.totalPlayerCount;
			playersFoundSlider.value = 0;

			transform.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundText");

			// Labels and markers are paired by child index, so both roots are read as having
			// matching order, and their count is taken from the labels root.
			var zonesLabelsRoot = mapButton.transform.Find("Labels");
			var zonesMarkersRoot = mapButton.transform.Find("Markers");
			int count = zonesLabelsRoot.childCount;
			mapLabelTexts = new ITextMeshProUGUIAdapter[count];
			mapLabelMarkers = new GameObject[count];
			for (int i = 0; i < count; i++)
			{
				mapLabelTexts[i] = zonesLabelsRoot.GetChild(i).GetComponent<ITextMeshProUGUIAdapter>();
				mapLabelMarkers[i] = zonesMarkersRoot.GetChild(i).gameObject;
			}

			startSearchingButton.onClick.AddListener(() => OnSearchButtonClick?.Invoke());
			cancelSearchingButton.onClick.AddListener(() => OnCancelSearchingClick?.Invoke());
		}

		/// <summary>
		/// Besides the animations, each show asks the activity window to refresh the quest list and
		/// the lobby network to update the profile.
		/// </summary>
		private void PlayShowAnimations(AnimationInfo[] animationsInfo)
		{
			foreach (var animationInfo in animationsInfo)
			{
				animationInfo.animation.Play(animationInfo.showAnimName);
			}

			mainMenuManager.activityWindow.ForceUpdateQuestList();
			mainMenuManager.lobbyNetwork.UpdateProfile();

			UpdateQuestButtonVisibility();
		}

		/// <summary>
		/// Shows the quest toggle, the arrow's parent, only while some running quest is not
		/// received. Missing quest data hides it.
		/// </summary>
		internal void UpdateQuestButtonVisibility()
		{
			bool hasUnreceivedQuest = false;
			if (mainMenuManager.activityWindow.PlayerQuestData != null)
			{
				foreach (var quest in mainMenuManager.activityWindow.PlayerQuestData.runningQuests)
				{
					if (!quest.received)
					{
						hasUnreceivedQuest = true;
						break;
					}
				}
			}

			buttonImageRectTransform.parent.gameObject.SetActive(hasUnreceivedQuest);
		}

		private void PlayHideAnimations(AnimationInfo[] animationsInfo)
		{
			foreach (var animationInfo in animationsInfo)
			{
				animationInfo.animation.Play(animationInfo.hideAnimName);
			}

			// Any hide also collapses an open quest list and resets its arrow.
			if (questListEnabled)
			{
				questListEnabled = false;
				questListAnimation.Play("QuestListHide");
				buttonImageRectTransform.localRotation = Quaternion.Euler(0, 0, 0);
			}
		}

		/// <summary>
		/// Start shows only when the panel is shown and Idle, and cancel only when shown and
		/// Searching. MatchFound shows neither.
		/// </summary>
		private void SetButtons()
		{
			startSearchingButton.gameObject.SetActive(enabled && state == ScreenState.Idle);
			cancelSearchingButton.gameObject.SetActive(enabled && state == ScreenState.Searching);
		}
	}
}
