/*
 * Base animated card for the match result screen. The caller polls PlayAnim, which advances a
 * state machine through the banner clip, a score count-up, the full clip and an overridable body
 * stage. It returns true only after the last stage and all spawn clips have finished. Update ticks
 * the displayed score toward the target given to SetScore, driving both the stars icon and the
 * label, which can show seconds as mm:ss. Skip forces every stage through at once and sets the
 * card's final layout.
 */
using UnityEngine;
using Client.UI;

namespace Client.MainMenu.UI.MatchResultView
{
	public class RewardCard : MonoBehaviour
	{
		[SerializeField] private GameObject scoreLabelObj;
		[SerializeField] private ExpSilverReward reward;
		[SerializeField] private StarsObject starsObj;
		[SerializeField] private Animation spawnAnim;
		[SerializeField] private bool convertScoreToTime;
		[SerializeField] private Animation bodyAnimation;

		private bool inited;
		private bool isAnimatingScore;
		private float curScore;
		private int targetScore;
		private AnimationState animationState = AnimationState.None;
		private ITextMeshProUGUIAdapter scoreLabel;

		private bool isVIPActive;

		public bool ReadyForAnim { get { return animationState == AnimationState.None; } }

		public bool IsVIPActive
		{
			get { return isVIPActive; }
			set
			{
				isVIPActive = value;
				reward.SetVipActive(value);
			}
		}

		/// <summary>
		/// PlayAnim moves through these stages in order, advancing at most one stage per call.
		/// </summary>
		enum AnimationState
		{
			None,
			Banner,
			BannerValue,
			Body,
			All,
		}

		public virtual void Reset()
		{
			animationState = AnimationState.None;
			// Skip raises both clip speeds to 1000, so they are restored here for the next run.
			spawnAnim["ShowRewardBanner"].speed = 1f;
			spawnAnim["ShowRewardAll"].speed = 1f;
		}

		public void SetReward(int rewardAmount, int vipReward)
		{
			Init();
			reward.SetAmount(rewardAmount, vipReward);
		}

		public bool PlayAnim()
		{
			switch (animationState)
			{
				case AnimationState.None:
					// Descending star configs count down from 25, and ascending ones count up from
					// 0.
					if (starsObj.Order == StarsObject.ConfigOrder.Descending)
					{
						curScore = 25;
					}
					else
					{
						curScore = 0;
					}
					SetScoreInternal(((int) curScore));
					spawnAnim.Play("ShowRewardBanner");
					animationState = AnimationState.Banner;
					break;

				case AnimationState.Banner:
					// AnimateScore only switches on counting in Update. This stage holds until the
					// truncated curScore equals targetScore.
					if (AnimateScore())
						animationState = AnimationState.BannerValue;
					break;

				case AnimationState.BannerValue:
					spawnAnim.Play("ShowRewardAll");
					animationState = AnimationState.Body;
					break;

				case AnimationState.Body:
					if (PlayBodyAnim())
						animationState = AnimationState.All;
					break;

				case AnimationState.All:
					break;
			}
			// Any clip still playing on spawnAnim keeps the result false, even in the All state.
			if (spawnAnim.isPlaying)
				return false;
			return animationState == AnimationState.All;
		}

		public bool IsAnimPlaying
		{
			get { return animationState != AnimationState.All && animationState != AnimationState.None; }
		}

		private bool AnimateScore()
		{
			isAnimatingScore = true;
			return targetScore == ((int) curScore);
		}

		public bool SetScore(int score)
		{
			Init();
			targetScore = score;
			var obj = starsObj.Set(score);
			// Returns true only when the sprite chosen for this score is named GoldStars.
			return obj != null && obj.name == "GoldStars";
		}

		private void SetScoreInternal(int score)
		{
			starsObj.Set(score);

			if (!convertScoreToTime)
			{
				scoreLabel.Text= score.ToString();
			}
			else
			{
				System.TimeSpan ts = System.TimeSpan.FromSeconds(score);
				// For example, 75 seconds shows as 01:15. TimeSpan.Minutes drops whole hours.
				scoreLabel.Text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			}
		}

		public bool Skip()
		{
			// Starting from None, these four calls step through Banner, BannerValue, Body and All.
			// Setting curScore to the target lets Banner pass at once, and the 1000 speeds make
			// the clips end almost immediately. A subclass body that returns false stays in Body
			// until SkipBodyAnim finishes it.
			PlayAnim();

			spawnAnim["ShowRewardBanner"].speed = 1000;
			curScore = targetScore;
			PlayAnim();
			PlayAnim();
			spawnAnim["ShowRewardAll"].speed = 1000;
			PlayAnim();
			GetComponent<CanvasGroup>().alpha = 1;
			RectTransform rTransform = (RectTransform) transform;
			rTransform.localScale = Vector3.one;
			rTransform.anchoredPosition = new Vector2(-612, rTransform.anchoredPosition.y);
			return SkipBodyAnim();
		}

		private void Init()
		{
			if (inited)
				return;

			inited = true;
			scoreLabel = scoreLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}

		protected virtual void Update()
		{
			if (!isAnimatingScore)
				return;

			isAnimatingScore = curScore != targetScore;
			if(isAnimatingScore)
			{
				if (Mathf.Abs(curScore - targetScore) <= 0.7)
					curScore = targetScore;

				// Speed grows with the remaining gap: 8.25 points per second within 3, 15 within
				// 7, 30 within 20, and 150 beyond that. For example, counting from 0 to 25 runs at
				// 150 until the gap is 20.
				if (Mathf.Abs(curScore - targetScore) <= 3)
				{
					curScore += Mathf.Sign(targetScore - curScore) * Time.deltaTime * 8.25f;
				}
				else if (Mathf.Abs(curScore - targetScore) <= 7)
				{
					curScore += Mathf.Sign(targetScore - curScore) * Time.deltaTime * 15f;
				}
				else if (Mathf.Abs(curScore - targetScore) <= 20)
				{
					curScore += Mathf.Sign(targetScore - curScore) * Time.deltaTime * 30f;
				}
				else
				{
					curScore += Mathf.Sign(targetScore - curScore) * Time.deltaTime * 150f;
				}
			}

			// Runs every frame while counting is on, so the stars and label follow the truncated
			// value.
			SetScoreInternal(((int) curScore));
		}

		/// <summary>
		/// The default body starts its clip and reports the stage done immediately.
		/// </summary>
		protected virtual bool PlayBodyAnim()
		{
			if (bodyAnimation != null)
				bodyAnimation.Play();
			return true;
		}

		/// <summary>
		/// Jumps the body clip to its last frame.
		/// </summary>
		protected virtual bool SkipBodyAnim()
		{
			if (bodyAnimation != null && bodyAnimation.clip != null)
				bodyAnimation[bodyAnimation.clip.name].normalizedTime = 1;
			return true;
		}

		void Awake()
		{
			// Putting the two clips on different layers lets Play("ShowRewardAll") run without
			// stopping ShowRewardBanner, because Play stops only clips on the same layer.
			spawnAnim["ShowRewardBanner"].layer = 0;
			spawnAnim["ShowRewardAll"].layer = 1;
		}
	}
}
