/*
 * Drives the matchmaking wait panel. Show and Hide play its animations and toggle IsVisible. The
 * owner must call Update every frame. While the panel is visible, Update advances a search timer
 * and, at random intervals, raises a simulated player counter toward the configured total along an
 * ease-out curve, updating the label and progress bar. Once MatchSearchingScreen.finishState is
 * set, the panel shows the full count instead.
 */
using Client.MonoBehaviours;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WorldMap
{
	internal sealed class WorldMapMatchSearching
	{
		private readonly Animation animation;

		private readonly ITextMeshProUGUIAdapter playerText;

		private readonly Scrollbar scrollbar;

		private float searchTime;

		private float nextFakeStepTimer;

		private int labelTime;

		private int fakePlayersCount;

		private ILobbyNetwork lobby;

		internal bool IsVisible { get; private set; }

		internal WorldMapMatchSearching(Transform root, ILobbyNetwork lobby)
		{
			this.lobby = lobby;
			animation = ((Component)root).GetComponent<Animation>();
			((UnityEvent)root.Find<Button>("CancelButton").onClick).AddListener((UnityAction)Hide);
			scrollbar = root.Find<Scrollbar>("ProgressBar");
			playerText = ((Component)scrollbar).transform.Find<ITextMeshProUGUIAdapter>("Text");
		}

		internal void Show()
		{
			if (!IsVisible)
			{
				animation.Play("ShowMenuView");
				IsVisible = true;
				playerText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", 0, Settings.Instance.totalPlayerCount);
			}
		}

		internal void Hide()
		{
			if (IsVisible)
			{
				animation.Play("HideMenuView");
				IsVisible = false;
			}
		}

		internal void Update()
		{
			if (!IsVisible)
			{
				return;
			}
			searchTime += Time.deltaTime;
			nextFakeStepTimer -= Time.deltaTime;
			// Accounts with fewer than three played matches use the tutorial search duration.
			float searchDuration = ((lobby.PlayedMatchCount < 3) ? Settings.Instance.tutorMatchMakingTime : Settings.Instance.matchMakingTime);
			int secondsLeft = (int)searchDuration - (int)searchTime;
			if (labelTime != secondsLeft)
			{
				labelTime = secondsLeft;
			}
			if (!MatchSearchingScreen.finishState)
			{
				if (nextFakeStepTimer < 0f)
				{
					int targetPlayersCount = Settings.Instance.totalPlayerCount;
					float progress = Mathf.Clamp01(searchTime / searchDuration);
					// Ease-out 1-(1-p)^2: at half the duration p=0.5 gives 0.75, so the target
					// count rises fast early and slows near the end.
					progress = (0f - (1f - progress) * (1f - progress) + 1f) * 1f;
					targetPlayersCount = (int)(progress * (float)Settings.Instance.totalPlayerCount);
					int playersGap = Mathf.Max(0, targetPlayersCount - fakePlayersCount);
					// Integer Random.Range excludes its upper bound, so with a gap of 10 the step
					// is -5..11. The outer Max keeps the counter from ever going down.
					int newFakePlayersCount = Mathf.Max(fakePlayersCount, fakePlayersCount + Random.Range(-(playersGap / 2), playersGap + 2));
					// Capped at total-1, so the full count appears only in the finish branch; a
					// total of 1 would give a range of 1..0.
					newFakePlayersCount = Mathf.Clamp(newFakePlayersCount, 1, Settings.Instance.totalPlayerCount - 1);
					playerText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", newFakePlayersCount, Settings.Instance.totalPlayerCount);
					fakePlayersCount = newFakePlayersCount;
					scrollbar.size = (float)fakePlayersCount / (float)Settings.Instance.totalPlayerCount;
					float timePerPlayer = searchDuration / (float)Settings.Instance.totalPlayerCount;
					// With 60 s and 20 players, each player is worth 3 s, so the next step comes
					// after 0.2 to 9 seconds.
					nextFakeStepTimer = Random.Range(0.2f, timePerPlayer * 3f);
				}
			}
			else
			{
				int totalPlayerCount = Settings.Instance.totalPlayerCount;
				playerText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", totalPlayerCount, totalPlayerCount);
				scrollbar.size = 1f;
			}
		}
	}
}
