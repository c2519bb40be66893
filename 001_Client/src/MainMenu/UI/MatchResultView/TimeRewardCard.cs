/*
 * Reward card whose body stage feeds match experience into a level bar, pausing the result screen
 * for each level gained. PlayBodyAnim is polled. It finishes once the bar has stopped with all
 * experience applied. A queued level hides the result view and opens the level-up window.
 * Otherwise, it starts applying experience. The window's approval callback resumes the bar and
 * restores the result view, and a later poll handles any further level.
 */
using UnityEngine;
using Client.Analytics;
using Client.Game;
using Client.Lobby.CharLevel;
using Client.MainMenu.UI.Level;

namespace Client.MainMenu.UI.MatchResultView
{
	internal class TimeRewardCard : RewardCard, IParticlesDisabler
	{
		[SerializeField] private LevelObjects levelObjects;

		private LevelUpWindow levelUpWindow;
		private CharacterType charType;

		private MatchResultView matchResultView;
	
		public void SetMatchResultView(MatchResultView matchResultView)
		{
			this.matchResultView = matchResultView;
		}

		internal void SetLevelObjects(CharacterType charType, ProfileLevelInfo profileLevel, LevelsInfo levelsInfo, int receivedExp)
		{
			this.charType = charType;
			// The bar is always set up for CharacterType.SpecialForce. The passed charType is only
			// queued with each level-up.
			levelObjects.Set(CharacterType.SpecialForce, profileLevel, levelsInfo, receivedExp);
		}

		public override void Reset()
		{
			base.Reset();
			HideParticles();
			levelUpWindow.Hide();
		}

		public void HideParticles()
		{
			levelObjects.Hide();
		}

		protected override bool PlayBodyAnim()
		{
			if (levelObjects.IsPlaying == false && levelObjects.AllExpApplied)
				return true;

			if (ProcessLevelChanged())
				return false;

			if (levelObjects.IsPlaying)
				return false;

			levelObjects.Show();
			levelObjects.ApplyExp();
			return false;
		}

		protected override bool SkipBodyAnim()
		{
			// A visible window is skipped on its own and returns false, so another Skip is needed
			// to finish the bar.
			if (levelUpWindow.IsVisible)
			{
				levelUpWindow.Skip();
				return false;
			}

			levelObjects.Skip();
			if (ProcessLevelChanged())
			{
				return false;
			}

			return true;
		}

		private void Awake()
		{
			// The window is created under the card's grandparent, so the card must sit at least
			// two levels deep when Awake runs.
			levelUpWindow = new LevelUpWindow(transform.parent.parent);
			levelUpWindow.OnLevelsApproved += () =>
			{
				levelUpWindow.Hide();
				levelObjects.Show();
				levelObjects.ContinueApplyExp();
				matchResultView.Show();
			};
		}

		protected override void Update()
		{
			base.Update();
			levelUpWindow.Update();

			// The labels are resized only while the bar is paused with experience still to apply.
			if(levelObjects.isActiveAndEnabled && !levelObjects.IsPlaying && !levelObjects.AllExpApplied)
				levelObjects.UpdateLabelsSize();
		}

		bool ProcessLevelChanged()
		{
			if (levelObjects.ReceivedLevelsCount != 0)
			{
				int receivedLevel = levelObjects.DequeueReceivedLevel();
				levelUpWindow.AddLevelIntoQueue(charType, receivedLevel);
				matchResultView.Hide(false);
				levelUpWindow.Show();

				// One analytics event is sent for each level taken from the queue.
				Main.SendAnalyticsEventGlobal(new AnalyticsData("LevelUpAnimStarted").AddParam("calledFrom", "MatchResultView").AddParam("level", receivedLevel));
			
				return true;
			}

			return false;
		}
	}
}
