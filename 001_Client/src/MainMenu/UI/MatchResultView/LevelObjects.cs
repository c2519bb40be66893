/*
 * Animates experience gain on a level progress bar one level segment at a time, tracking how much
 * exp is still to apply and which level numbers the fill crossed. Set derives the start exp as
 * profile experience minus the diff, resolves the current and next level, snaps the bar to the
 * start and targets the final exp. While the bar animates, Update calls CalculateExp each frame to
 * turn the bar fraction into exp, lower expToApply and queue reached levels. Once a segment ends,
 * ContinueApplyExp re-runs Set with the remaining exp, and Skip repeats this instantly. At max
 * level the bar is pinned full and applying stops; the particle anchor follows the bar value.
 */
using System.Collections.Generic;
using Client.Lobby.CharLevel;
using Client.UI.AnimatedProgressbar;
using GameClient.UI.MainMenu;
using UnityEngine;
using Client.UI;
using Client.MainMenu.UI.Level;
using Client.Game;

namespace Client.MainMenu.UI.MatchResultView
{
	public sealed class LevelObjects : MonoBehaviour
	{
		[SerializeField] private AnimatedProgressbar progressbar;

		[SerializeField] private LevelObject levelObjLeft;
		[SerializeField] private LevelObject levelObjRight;

        [SerializeField] private AnimationInfo animInfo;

		[Header("Set correct start state here")] [SerializeField]
		private bool windowEnabled;
        [SerializeField] private GameObject expImageObj;
        [SerializeField] private RectTransform progressParticlesParent;

        [SerializeField] private GameObject expLabelObj;
        [SerializeField] private GameObject expToApplyLabelObj;
		private ParticleSystem[] progressParticles;

        private ITextMeshProUGUIAdapter expLabel;
		private ITextMeshProUGUIAdapter expToApplyLabel;

		private float leftBorderExp;
		private float rightBorderExp;
		private float startExp;
		private float curExp;
		private float targetExp;
		private float expToApply;
		private bool maxLevelReached;

		private LevelsInfo levelsInfo;
		private ProfileLevelInfo profileLevelInfo;
		private LevelInfo currLevelInfo;
		private LevelInfo nextLevelInfo;
		private CharacterType charType;

        private Queue<int> receivedLevels = new Queue<int>();

        public bool IsPlaying { get { return progressbar.IsPlaying; } }
		public bool Enabled { get { return windowEnabled; } }

		/// <summary>
		/// True at max level, or when nothing is left to apply and curExp has not reached the next
		/// requirement; reaching the requirement keeps this false so ContinueApplyExp can move on
		/// to the next level.
		/// </summary>
		public bool AllExpApplied { get { return maxLevelReached || (expToApply == 0f && curExp < nextLevelInfo.expRequirement); } }

		/// <summary>
		/// Clears the max-level state, shows the exp image again (SetReachedMaxLevel hides it) and
		/// stores the whole diff as exp still to apply.
		/// </summary>
		public void Set(CharacterType characterType, ProfileLevelInfo profileLevel, LevelsInfo levelsInfo, int expDiff)
		{
			maxLevelReached = false;
            expImageObj.gameObject.SetActive(true);
			expToApply = expDiff;

			charType = characterType;
			Set(profileLevel, levelsInfo, expDiff);
		}

		public void ApplyExp()
		{
			if(AllExpApplied) return;

			progressbar.ApplyWithAnim();
		}

		/// <summary>
		/// Re-derives the start as profile experience minus the remaining exp. Example with
		/// requirements 100/200/300, experience 250 and diff 100: if the first segment ends with
		/// the bar full, curExp is 200 and 50 remains, so Set starts at 200 and shows levels 2 to
		/// 3.
		/// </summary>
		public void ContinueApplyExp()
		{
			if(AllExpApplied) return;
			
			Set(profileLevelInfo, levelsInfo, (int) expToApply);
			if(maxLevelReached) return;
			progressbar.ApplyWithAnim();
		}

		public void Skip()
		{
			// Each pass fills at most one level, so the loop repeats until CalculateExp has used
			// up all remaining exp or max level is reached; at max level Set returns before the bar is set again.
			while (expToApply != 0)
			{
				Set(profileLevelInfo, levelsInfo, (int)expToApply);
				if (maxLevelReached) break;
				progressbar.ApplyInstantly();
				CalculateExp();
			}

			progressbar.ApplyInstantly();
			Show();

			if(this.animInfo.animation != null)
			{
				this.animInfo.animation[this.animInfo.showAnimName].normalizedTime = 1f;
			}

			SetExpLabels();
		}

		public int ReceivedLevelsCount { get { return receivedLevels.Count; } }

		/// <summary>
		/// Returns -1 when the queue is empty.
		/// </summary>
		public int DequeueReceivedLevel()
		{
			return receivedLevels.Count > 0 ? receivedLevels.Dequeue() : -1;
		}

		public void ClearReceivedLevels()
		{
			receivedLevels.Clear();
		}

		public void Show()
		{
			if(windowEnabled == true) return;

			if(this.animInfo.animation != null)
			{
				this.animInfo.animation.Play(this.animInfo.showAnimName);
			}

			windowEnabled = true;
            foreach (var p in progressParticles)
            {
                p.Play();
            }
		}

		public void Hide()
		{
			if(windowEnabled == false) return;

			if (this.animInfo.animation != null)
			{
				this.animInfo.animation.Play(this.animInfo.hideAnimName);
			}

			windowEnabled = false;
			foreach (var p in progressParticles)
			{
				p.Stop();
			}
        }

		public void HideInstantly()
		{
			Hide();

			if (this.animInfo.animation != null)
			{
				this.animInfo.animation[this.animInfo.hideAnimName].normalizedTime = 1f;
			}
		}

		public float DelayBeforeFillStart { get { return progressbar.delayBeforeFillStart; } set { progressbar.delayBeforeFillStart = value; } }

		public void UpdateLabelsSize()
		{
			((RectTransform)this.expLabel.GameObject.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, expLabel.GetSize().x);
		}

		/// <summary>
		/// Calls InitLabels because the labels are written here, then shows the last two levels
		/// with the bar full.
		/// </summary>
		private void SetReachedMaxLevel()
		{
			InitLabels();
			maxLevelReached = true;
			this.expImageObj.gameObject.SetActive(false);

			expLabel.Text = LocalizationManager.GetLocalizedValue("matchRewardMaxLevel");
			expToApplyLabel.Text = string.Empty;

			progressbar.Set(1f);
			progressbar.ApplyInstantly();

			levelObjLeft.Set(charType, levelsInfo.MaxLevel-1);
			levelObjRight.Set(charType, levelsInfo.MaxLevel);
		}

		private void Set(ProfileLevelInfo profileLevel, LevelsInfo levelsInfo, int expDiff)
		{
			this.levelsInfo = levelsInfo;
			profileLevelInfo = profileLevel;
			startExp = profileLevel.experience - expDiff;
			// A diff larger than the profile experience clamps the start to 0.
			if(startExp < 0f) startExp = 0f;

			currLevelInfo = levelsInfo.GetLevelByExp((int)startExp);
			if (currLevelInfo.level == levelsInfo.MaxLevel)
			{
				SetReachedMaxLevel();
				return;
			}
			nextLevelInfo = levelsInfo.GetLevelInfo(currLevelInfo.level + 1);
			levelObjLeft.Set(charType, currLevelInfo.level);
			levelObjRight.Set(charType, nextLevelInfo.level);

			curExp = startExp;

			// The bar is first set to the start exp and applied instantly, then retargeted to the
			// final experience, so a later ApplyWithAnim animates from start to final.
			SetProgressbar(currLevelInfo.expRequirement, nextLevelInfo.expRequirement, startExp);
			progressbar.ApplyInstantly();
			SetProgressbar(currLevelInfo.expRequirement, nextLevelInfo.expRequirement, profileLevel.experience);
		}

		private void SetProgressbar(float leftBorder, float rightBorder, float targetExp)
		{
			// A right border below the left one is raised to it, so the range is never negative.
			if(rightBorder < leftBorder) rightBorder = leftBorder;

			progressbar.Set(leftBorder, rightBorder, targetExp);

			leftBorderExp = leftBorder;
			rightBorderExp = rightBorder;
			this.targetExp = targetExp;
			// startExp becomes the label baseline for this segment.
			this.startExp = curExp;

			SetExpLabels();
        }

		private void Awake()
		{
			InitLabels();

			InitProgressParticle();
		}

		private void InitProgressParticle()
		{
			progressParticles = progressParticlesParent.GetComponentsInChildren<ParticleSystem>();
        }

		private void Update()
		{
			UpdateProgressbarValues();
			UpdateProgressParticles();
		}

		private void UpdateProgressParticles()
		{
			// Moves the anchors only when the bar value has changed.
			if(progressParticlesParent.anchorMin.x == progressbar.Value) return;

			progressParticlesParent.anchorMin = progressParticlesParent.anchorMax = new Vector2(progressbar.Value, .5f);
			progressParticlesParent.anchoredPosition = Vector3.zero;
        }

		private void UpdateProgressbarValues()
		{
			if(!progressbar.IsPlaying) return;

			CalculateExp();
			SetExpLabels();
		}

		private void CalculateExp()
		{
			float lastExp = curExp;

			// Maps the bar fraction onto the segment, e.g. borders 100..200 at value 0.3 give 130;
			// the increase since the last frame is subtracted from expToApply.
			curExp = leftBorderExp + progressbar.Value * (rightBorderExp-leftBorderExp);
			expToApply -= curExp - lastExp;
			// Less than one exp left counts as none, and curExp snaps to the target.
			if(expToApply < 1)
			{
				expToApply = 0;
				curExp = targetExp;
			}

			if(curExp >= nextLevelInfo.expRequirement)
			{
                // A level is skipped when the queue's front already holds it, since this runs
                // every frame while curExp stays above the requirement.
                if (receivedLevels.Count == 0 || receivedLevels.Peek() != nextLevelInfo.level)
                {
                    receivedLevels.Enqueue(nextLevelInfo.level);
                }
			}
		}

		private void SetExpLabels()
		{
			InitLabels();
			expLabel.Text = ((int)curExp).ToString();
			// Shows exp gained so far in this segment: target 250, start 150 and 100 still to
			// apply give 0 (empty label), and 50 left gives "+50".
			int exp = (int)(targetExp - startExp - expToApply);
			expToApplyLabel.Text = exp > 0? "+" + exp : exp < 0? exp.ToString() : string.Empty;

			UpdateLabelsSize();
		}

		private void InitLabels()
		{
			// Labels are fetched once, on first use.
			if(expLabel != null) return;

			expLabel = expLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			expToApplyLabel = expToApplyLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}
	}
}
