using Client.Game.HUD.MatchFinished;
using Client.Lobby;
using UnityEngine;

namespace Client.MainMenu.UI.MatchResultView
{
	internal class PlaceRewardCard : RewardCard, IParticlesDisabler
	{
		[SerializeField] private RatingObjects ratingObjects;
		[SerializeField] private NewLeagueWindow leagueUpWindow;

		private MatchResultView matchResultView;

		public void SetMatchResultView(MatchResultView matchResultView)
		{
			this.matchResultView = matchResultView;
		}
	
		public ReceivedLeagueInfo DequeueReceivedLeague()
		{
			return ratingObjects.DequeueReceivedLeague();
		}

		public int ReceivedLeaguesPoolCount
		{
			get { return ratingObjects.ReceivedLeaguesCount; }
		}

		public void SetRatingObjects(RatingSystemInfo ratingInfo, int receivedRating)
		{
			ratingObjects.Set(ratingInfo, receivedRating);
		}

		public override void Reset()
		{
			base.Reset();
			HideParticles();
		}

		public void HideParticles()
		{
			ratingObjects.Hide();
		}

		/// <summary>
		/// Returns true only when the rating animation has finished and is not waiting; a league
		/// window pauses it until the window's OnHidden handler resumes.
		/// </summary>
		protected override bool PlayBodyAnim()
		{
			// Если рейтинговых анимаций не будет, сразу отображаем итоги другими картами
			if (ratingObjects.IsPlaying == false && ratingObjects.WaitingForContinue == false)
				return true;
		
			// Окно повышения лиги сработает позже, когда отработает анимация
			if (ProcessLeagueChanged())
				return false;
		
			if (ratingObjects.IsPlaying)
				return false;

			ratingObjects.Show();
			ratingObjects.ApplyRating();
			return false;
		}

		/// <summary>
		/// Each call moves one stage forward: it closes an open window first, then skips rating,
		/// and reports false while a newly received league window still has to be skipped.
		/// </summary>
		protected override bool SkipBodyAnim()
		{
			// Если окно, то достаточно скипнуть его, и продолжится выполнение на новом вызове SkipBodyAnim()
			if (leagueUpWindow.Enabled)
			{
				leagueUpWindow.Skip();
				return false;
			}

			ratingObjects.Skip();
			// Если новая лига открылась после скипа, ждем окончания еще одного скипа
			return !ProcessLeagueChanged();
		}

		private void Awake()
		{
			// Restores the rating panel and the results view once the league window closes.
			leagueUpWindow.OnHidden += () =>
			{
				ratingObjects.Show();
				ratingObjects.ContinueApplying();
				matchResultView.Show();
			};
		}

		/// <summary>
		/// Shows one queued league at a time; the rest are handled on later calls.
		/// </summary>
		private bool ProcessLeagueChanged()
		{
			if (ratingObjects.ReceivedLeaguesCount != 0)
			{
				ReceivedLeagueInfo receivedLeague = ratingObjects.DequeueReceivedLeague();
				leagueUpWindow.EnqueueReceivedLeague(receivedLeague);
				matchResultView.Hide(false); // Отключится по окончании анимации окна выше
				leagueUpWindow.Show();

				return true;
			}

			return false;
		}

		protected override void Update()
		{
			base.Update();
		
			if(ratingObjects.isActiveAndEnabled
			   && ratingObjects.WaitingForContinue)
				ratingObjects.UpdateLabelsSize();
		}
	}
}
