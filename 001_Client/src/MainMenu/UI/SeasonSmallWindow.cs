/*
 * Runs a main-menu panel summarizing season progress, which opens the activity window on the
 * season tab when clicked. Show does nothing until a profile exists at level 3 or higher; after
 * that it marks the panel dirty. Update retries the refresh while the panel is visible until
 * season reward data arrives, and it toggles the reward marker from that data.
 */
namespace Client.MainMenu.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using Client.UI;

	internal sealed class SeasonSmallWindow : MenuView
	{
		private readonly MainMenuManager mainMenuManager;
		private readonly Scrollbar progressBar;
		internal readonly ITextMeshProUGUIAdapter seasonRemainingTimeText;
		private readonly ITextMeshProUGUIAdapter seasonTierText;
		private readonly GameObject seasonStartText;
		private bool needUpdate;
		private readonly GameObject loadingTextObject;
		private readonly GameObject markerObj;

		public SeasonSmallWindow(MainMenuManager mainMenuManager)
			: base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/SeasonSmallWindow")
		{
			this.mainMenuManager = mainMenuManager;
			
			var rootT = Transform.Find ("Root");
			markerObj = rootT.Find("MarkerObj").gameObject;
			markerObj.SetActive(false);
			rootT.GetComponent<Button>().onClick.AddListener (() => {
				mainMenuManager.activityWindow.SetTab (MainMenu.UI.Activity.ActivityWindow.TabType.Season);
				mainMenuManager.ShowActivityWindow ();
			});
			loadingTextObject = Transform.Find("LoadingText").gameObject;
			seasonRemainingTimeText = Transform.Find < ITextMeshProUGUIAdapter > ("SeasonRemainingTime");
			seasonRemainingTimeText.Text = "";
			seasonTierText = rootT.Find < ITextMeshProUGUIAdapter > ("SeasonTier");
			seasonTierText.Text = "";
			progressBar = rootT.Find<Scrollbar>("ProgressBar");
			progressBar.gameObject.SetActive(false);

			seasonStartText = rootT.Find("SeasonStartText").gameObject;
			seasonStartText.SetActive(false);
		}

		private void RefreshProgressBar()
		{
			if (!mainMenuManager.activityWindow.IsSeasonRewardDataReceived)
			{
				return;
			}
			needUpdate = false;
			// Battle tokens map onto a 0 to 100 scale, so 50 tokens give a half-filled bar.
			progressBar.size = mainMenuManager.activityWindow.BattleTokens / 100f;
			progressBar.gameObject.SetActive(true);

			// Once the data is present, the loading text gives way to the bar and the season start
			// text.
			loadingTextObject.SetActive(false);
			seasonStartText.SetActive(true);
		}

		internal void Update()
		{
			if (mainMenuManager.activityWindow.IsSeasonRewardDataReceived)
			{
				markerObj.gameObject.SetActive(mainMenuManager.activityWindow.IsSeasonRewardReceiveAvailable);
			}
			if (needUpdate && IsVisible)
			{
				RefreshProgressBar();
			}
		}

		public override void Show()
		{
			// Returning before base.Show leaves the panel hidden and needUpdate unset for players
			// below level 3.
			if (mainMenuManager.lobbyNetwork.LocalProfile == null ||
				mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.level < 3)
				return;

			base.Show();
			needUpdate = true;
			RefreshProgressBar();
		}
	}
}
