/*
 * Shows a gathered/max resource count and animates changes to the gathered amount. When only the
 * gathered amount changes and animTime is positive, a floating label carrying the difference moves
 * from animStartPlace to the main label over animTime seconds. It fades by alphaCurve while the
 * main label counts toward the new total. Any other change redraws the label at once, and calls
 * that change nothing are ignored.
 */
using UnityEngine;
using Client.UI;

namespace Client.MainMenu.UI.ResourceView
{
	internal class ResourceAmountLabel : MonoBehaviour
	{
		[SerializeField] private GameObject amountLabelObj;
		[SerializeField] private RectTransform animStartPlace;
		[SerializeField] private Transform animatedObjTransform;
		[SerializeField] private GameObject animatedAmountLabelObj;
		[SerializeField] private CanvasGroup animatedObjGroup;
		[SerializeField] private float animTime;
		[SerializeField] private AnimationCurve movementCurve;
		[SerializeField] private AnimationCurve alphaCurve;
		[SerializeField] private bool showMaxAmount = true;
		[SerializeField] private bool animateText = true;

		private ITextMeshProUGUIAdapter amountLabel;
		private ITextMeshProUGUIAdapter animatedAmountLabel;
		private float animStartTime = -100f;

		private int gatheredCount;
		private int maxAmount;
		private int animatedLabelVal;
		private bool animInProgress;
		private int changedAmountForAnim;

		public void Set(int gathered, int max)
		{
			// For example, 40/100 to 55/100 animates +15, while 40/100 to 40/120 only redraws.
			bool maxAmountNotChanged = max == maxAmount;
			if (gathered == gatheredCount && maxAmountNotChanged)
				return;

			var changedAmount = gathered - gatheredCount;
			gatheredCount = gathered;
			maxAmount = max;
			InitLabels();
			if (maxAmountNotChanged && animTime > 0)
			{
				animatedAmountLabel.Text = changedAmount.ToString();
				PlayAnim(changedAmount);
			}
			else
			{
				ApplyConfig();
			}
		}

		private void InitLabels()
		{
			if (amountLabel != null)
				return;

			amountLabel = amountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			animatedAmountLabel = animatedAmountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}

		private void ApplyConfig()
		{
			InitLabels();
			SetLabels(gatheredCount, maxAmount);
		}

		void PlayAnim(int changedAmount)
		{
			InitLabels();
			animStartTime = Time.time;
			animInProgress = true;
			changedAmountForAnim = changedAmount;
		}

		void Update()
		{
			// Editor only: each Q press adds 100 with a max of 9999. When the max differs, that
			// press redraws without animating.
			if (Application.isEditor && Input.GetKeyDown(KeyCode.Q))
				Set(gatheredCount + 100, 9999);

			UpdateAnim();
		}

		void UpdateAnim()
		{
			if (!animInProgress)
				return;

			// Clamping makes t land exactly on 1, which ends the animation below.
			float t = Mathf.Min((Time.time - animStartTime) / animTime, 1f);
			animatedObjTransform.position = Vector3.Lerp(animStartPlace.position, amountLabelObj.transform.position, movementCurve.Evaluate(t));

			if (animateText)
			{
				// For example, a +20 change at t 0.5 gives 10, so the main label shows gathered
				// minus 10.
				int animatedVal = (int) Mathf.Lerp(changedAmountForAnim, 0, t);
				if (animatedVal != animatedLabelVal)
				{
					animatedAmountLabel.Text = animatedVal.ToString();
					SetLabels(gatheredCount - animatedVal, maxAmount);
					animatedLabelVal = animatedVal;
				}
			}

			animatedObjGroup.alpha = Mathf.Lerp(0f, 1f, alphaCurve.Evaluate(t));

			if (t == 1f)
			{
				animInProgress = false;
				// Writes the real totals once the flight ends.
				ApplyConfig();
			}
		}

		void SetLabels(int cur, int max)
		{
			if (showMaxAmount)
				amountLabel.Text = string.Format("{0}/{1}", cur.ToString(), max.ToString());
			else
				amountLabel.Text = cur.ToString();
		}
	}
}
