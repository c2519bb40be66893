/*
 * Drives a main-menu panel that summarizes daily quest progress and opens the activity window on
 * the quest tab when its root is clicked. Show marks the panel dirty and refreshes at once. Update
 * keeps retrying that refresh while the panel is visible until the activity window has quest data,
 * toggles the reward marker, and re-checks whether the player's level unlocks the panel. The
 * refresh sorts the reward chests by required points and shows the chests around the current
 * points on a progress bar. It also prints the time left until the next 09:00 local time.
 */
namespace Client.MainMenu.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using System;
	using Button = UnityEngine.UI.Button;
	using VIPItems;
	using System.Collections.Generic;
	using Client.UI;
	using Client.Network.Responses.Lobby;

	internal sealed class QuestSmallWindow : MenuView
	{
		private readonly MainMenuManager mainMenuManager;
		private readonly Scrollbar dailyActivityProgressBar;
		private readonly ITextMeshProUGUIAdapter weeklyRemainingTimeText;
		/// <summary>
		/// Set by Show and cleared only when a refresh finds quest data, so Update retries while
		/// the panel is visible until then.
		/// </summary>
		private bool needUpdate;
		/// <summary>
		/// True once the player's level is above 2; it gates the reward marker and hides the
		/// not-available button.
		/// </summary>
		private bool isAvailable;
		private readonly GameObject questLoadingTextObject;
		private readonly GameObject markerObj;

		private readonly Button notAvailableButton;
		private readonly Tooltip notAvailableTooltip;
		/// <summary>
		/// Last level-info version evaluated; starting at -1 makes the first received profile with
		/// any other version trigger an evaluation.
		/// </summary>
		private float levelInfoVer = -1f;
		/// <summary>
		/// Chest views cloned from the template and reused by index across refreshes.
		/// </summary>
		private readonly List<ChestItem> chestItems = new List<ChestItem>(6);

		public QuestSmallWindow(MainMenuManager mainMenuManager)
			: base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/QuestSmallWindow")
		{

			this.mainMenuManager = mainMenuManager;
			var rootT = Transform.Find("Root");
			markerObj = rootT.Find("MarkerObj").gameObject;

			rootT.GetComponent<Button>().onClick.AddListener (() => {
				mainMenuManager.activityWindow.SetTab (MainMenu.UI.Activity.ActivityWindow.TabType.Quest);
				mainMenuManager.ShowActivityWindow ();
			});
			questLoadingTextObject = Transform.Find("QuestLoadingText").gameObject;
			weeklyRemainingTimeText = Transform.Find < ITextMeshProUGUIAdapter > ("WeeklyRemainingTime");
			weeklyRemainingTimeText.Text = "";
			dailyActivityProgressBar = rootT.Find<Scrollbar>("DailyActivityProgressBar");
			// The Chest child stays an inactive template, so every clone made from it must be
			// activated when shown.
			dailyActivityProgressBar.transform.Find("Chest").gameObject.SetActive(false);

			// The bar stays hidden and the loading text stays visible until a refresh finds quest
			// data.
			dailyActivityProgressBar.gameObject.SetActive(false);

			notAvailableTooltip = Transform.FindChildComponent<Tooltip>("NotAvailableTooltip");
			notAvailableTooltip.AnimSpeed = 1f;
			notAvailableButton = Transform.FindChildComponent<Button>("NotAvailableButton");
			notAvailableButton.onClick.AddListener(ShowNotAvailablePopup);
			notAvailableButton.transform.FindChildComponent<ITextMeshProUGUIAdapter>("NotAvailableText").Text =
				LocalizationManager.GetFormat("willBeUnlocked", 3);

		}

		/// <summary>
		/// Example with thresholds 20, 40, 60 and 80 and 50 points: chest 20 is skipped because 40
		/// is also reached, chests 40 and 60 are shown, and chest 80 is skipped because 60 is
		/// unreached. The bar size is (50 - 40) / (60 - 40) = 0.5.
		/// </summary>
		private void RefreshProgressBar()
		{
			if (!mainMenuManager.activityWindow.PlayerQuestDataReceived)
			{
				return;
			}
			needUpdate = false;
			var dailyQuests = mainMenuManager.activityWindow.PlayerQuestData;
			int startPoints = 0;
			int endPoints = 0;
			// The neighbour checks below rely on this ascending order by required points; a chest
			// with no reward entry sorts as 0.
			Array.Sort(dailyQuests.dailyRewardChests, (i1, i2) => {
				var item1 = mainMenuManager.activityWindow.GetQuestReward(i1.name);
				var item2 = mainMenuManager.activityWindow.GetQuestReward(i2.name);
				int p1 = item1 != null ? item1.needPointsToReceive : 0;
				int p2 = item2 != null ? item2.needPointsToReceive : 0;
				return p1.CompareTo(p2); });
			int shownCount = 0;
			for (var i = 0; i < dailyQuests.dailyRewardChests.Length; i++)
			{
				var chest = dailyQuests.dailyRewardChests[i];
				var reward = mainMenuManager.activityWindow.GetQuestReward(chest.name);
				// Because chests are visited in ascending order, startPoints ends as the highest
				// reached threshold and endPoints as the lowest unreached one.
				bool isCurrent = reward.needPointsToReceive <= dailyQuests.dailyActivityPoints;
				if (isCurrent)
				{
					startPoints = reward.needPointsToReceive;
				}
				else if (endPoints == 0)
				{
					endPoints = reward.needPointsToReceive;
				}
				if (isCurrent)
				{
					// A reached chest is skipped when the next one is also reached, unless that
					// next one is the last chest, so with every chest reached the final two are
					// shown.
					if (i + 1 < dailyQuests.dailyRewardChests.Length)
					{
						var nextChest = dailyQuests.dailyRewardChests[i + 1];
						if (mainMenuManager.activityWindow.GetQuestReward(nextChest.name).needPointsToReceive <=
							dailyQuests.dailyActivityPoints && i + 1 < dailyQuests.dailyRewardChests.Length - 1)
						{
							continue;
						}
					}
				}
				else if (i - 1 > -1)
				{
					var prevChest = dailyQuests.dailyRewardChests[i - 1];
					if (mainMenuManager.activityWindow.GetQuestReward(prevChest.name).needPointsToReceive >
					dailyQuests.dailyActivityPoints)
					{
						continue;
					}
				}
				ChestItem item;
				// Items are reused in the order chests are shown; the list grows to the largest
				// number of chests shown at once.
				if (shownCount >= chestItems.Count)
				{
					var origItem = dailyActivityProgressBar.transform.Find("Chest").gameObject;
					item = new ChestItem(
						UnityEngine.Object.Instantiate(origItem, origItem.transform.parent, false));
					chestItems.Add(item);
				}
				else
				{
					item = chestItems[shownCount];
				}
				item.gameObject.SetActive(true);
				item.Refresh(chest);
				shownCount++;
			}
			for (int i = shownCount; i < chestItems.Count; i++)
			{
				chestItems[i].gameObject.SetActive(false);
			}
			for (int i = 0; i < shownCount; i++)
			{
				// With two chests the first sits at 10% of the bar width and the second at 95%; a
				// lone chest goes to 95%.
				float pos = i > 0 || shownCount == 1 ? 0.95f : 0.1f;
				chestItems[i].UpdatePosition(pos);
			}
			// endPoints stays 0 when every chest is reached, which fills the bar; with 0 points
			// and a first threshold of 20 the size is 0 / 20 = 0.
			dailyActivityProgressBar.size = endPoints == 0 ? 1.0f : (float)(dailyQuests.dailyActivityPoints - startPoints) / (float)(endPoints - startPoints);
			DateTime now = DateTime.Now;
			// The target is today at 09:00, or tomorrow when the hour is already 9 or later, so
			// the remaining span is at most one day.
			DateTime target = new DateTime(now.Year, now.Month, now.Day, 9, 0, 0);
			if (now.Hour >= 9)
				target = target.AddDays(1);
			if (DateTime.Now > target)
			{
				weeklyRemainingTimeText.Text = LocalizationManager.GetFormat ("time_ms", 0, 0);
			}
			else
			{
				TimeSpan remaining = (target - DateTime.Now);
				// At exactly 09:00 the span is a full day and shows as 1 day 0 hours; shorter
				// spans fall to hours and minutes, then minutes and seconds.
				if (remaining.TotalDays >= 1)
				{
					weeklyRemainingTimeText.Text = LocalizationManager.GetFormat("time_dh", remaining.Days, remaining.Hours);
				}
				else if (remaining.TotalHours >= 1)
				{
					weeklyRemainingTimeText.Text = LocalizationManager.GetFormat("time_hm", remaining.Hours, remaining.Minutes);
				}
				else
				{
					weeklyRemainingTimeText.Text = LocalizationManager.GetFormat("time_ms", remaining.Minutes, remaining.Seconds);
				}
			}
			questLoadingTextObject.SetActive(false);
			dailyActivityProgressBar.gameObject.SetActive(true);
		}

		internal void Update()
		{
			if (mainMenuManager.activityWindow.PlayerQuestData != null)
			{
				// The marker needs both the level unlock and a claimable reward, and it is left
				// unchanged until quest data exists.
				markerObj.gameObject.SetActive(isAvailable && mainMenuManager.activityWindow.RewardReceiveAvailable);
			}
			if (needUpdate && IsVisible)
			{
				RefreshProgressBar();
			}
			// Runs every frame but only does work when the profile's level-info version changes.
			UpdateIsAvailable();


		}

		private void UpdateIsAvailable()
		{
			if (mainMenuManager.lobbyNetwork.ProfileReceived &&
				levelInfoVer != mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.version)
			{
				levelInfoVer = mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.version;
				// Level 3 or higher unlocks the panel, the same level passed to the willBeUnlocked
				// text.
				isAvailable = mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.level > 2;
				notAvailableButton.gameObject.SetActive(!isAvailable);
			}
		}

		public override void Show()
		{
			base.Show();
			needUpdate = true;
			RefreshProgressBar();
		}

		internal void ShowNotAvailablePopup()
		{
			notAvailableTooltip.Show(LocalizationManager.GetFormat("willBeUnlocked", 3));
		}

		/// <summary>
		/// Wraps one cloned chest view: its Image shows the chest sprite and a child icon marks the
		/// chest as received.
		/// </summary>
		private class ChestItem
		{
			internal readonly GameObject gameObject;
			private readonly Image chestImage;
			private readonly GameObject receivedIconObject;
			private float percentPos;

			internal ChestItem(GameObject gameObject)
			{
				this.gameObject = gameObject;
				chestImage = gameObject.GetComponent<Image>();
				receivedIconObject = gameObject.transform.Find("ReceivedIcon").gameObject;

			}

			internal void Refresh(QuestDataResponse.PlayerQuestData.Chest chest)
			{
				chestImage.sprite = Resources.Load<Sprite>("UI/ChestIcons/Small/" + chest.name);
				receivedIconObject.SetActive(chest.received);
			}

			internal void UpdatePosition(float percentPos)
			{
				var rt = (RectTransform)gameObject.transform;
				// The offset is a fraction of the parent's current width; for example, 0.95 on a
				// parent 400 units wide gives x = 380.
				float parentWidth = ((RectTransform)( rt).parent).rect.width;
				rt.anchoredPosition = new Vector2(percentPos * parentWidth, 0);
			}
		}
	}
}
