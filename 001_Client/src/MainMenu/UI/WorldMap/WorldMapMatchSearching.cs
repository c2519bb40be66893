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
			// Players with fewer than 3 played matches get the tutorial search duration.
			float num = ((lobby.PlayedMatchCount < 3) ? Settings.Instance.tutorMatchMakingTime : Settings.Instance.matchMakingTime);
			int num2 = (int)num - (int)searchTime;
			if (labelTime != num2)
			{
				labelTime = num2;
			}
			if (!MatchSearchingScreen.finishState)
			{
				if (nextFakeStepTimer < 0f)
				{
					int num3 = Settings.Instance.totalPlayerCount;
					float num4 = Mathf.Clamp01(searchTime / num);
					// Ease-out curve 1-(1-t)^2: at t=0.5 the target is 75% of the total, so the
					// count rises fast then slows.
					num4 = (0f - (1f - num4) * (1f - num4) + 1f) * 1f;
					num3 = (int)(num4 * (float)Settings.Instance.totalPlayerCount);
					int num5 = Mathf.Max(0, num3 - fakePlayersCount);
					// Never decreases; the random step ranges from minus half the gap up to the
					// gap plus one.
					int num6 = Mathf.Max(fakePlayersCount, fakePlayersCount + Random.Range(-(num5 / 2), num5 + 2));
					// Held below the total so a full lobby is shown only in the finish state.
					num6 = Mathf.Clamp(num6, 1, Settings.Instance.totalPlayerCount - 1);
					playerText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", num6, Settings.Instance.totalPlayerCount);
					fakePlayersCount = num6;
					scrollbar.size = (float)fakePlayersCount / (float)Settings.Instance.totalPlayerCount;
					float num7 = num / (float)Settings.Instance.totalPlayerCount;
					// Upper bound scales with time per player; e.g. 30 s over 10 players gives a
					// step of 0.2 to 9 s.
					nextFakeStepTimer = Random.Range(0.2f, num7 * 3f);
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
