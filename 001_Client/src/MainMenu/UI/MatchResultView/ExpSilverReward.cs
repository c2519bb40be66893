/*
 * Shows the common and VIP amounts of a reward as "+N" labels, and dims whichever of the two
 * groups does not apply.
 */
using UnityEngine;
using Client.UI;

namespace Client.MainMenu.UI.MatchResultView
{
	public class ExpSilverReward : MonoBehaviour
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private GameObject labelCommonObj;
		[SerializeField] private GameObject labelVipObj;
		[SerializeField] float notActiveOpacity = 0.7f;
		[SerializeField] private CanvasGroup vipCanvasGroup;
		private bool inited;
		private ITextMeshProUGUIAdapter label1;
		private ITextMeshProUGUIAdapter label2;

		public void SetVipActive(bool active)
		{
			// When VIP is active, the common group fades to notActiveOpacity and the VIP group
			// shows fully. When it is inactive, the reverse holds.
			canvasGroup.alpha = active ? notActiveOpacity : 1f;
			vipCanvasGroup.alpha = active ? 1f : notActiveOpacity;
		}

		public void SetAmount(int commonAmount, int vipAmount)
		{
			Init();
			label1.Text = "+" + commonAmount;
			label2.Text = "+" + vipAmount;
		}

		private void Init()
		{
			// The adapter lookups run only once, on the first SetAmount.
			if (inited)
				return;

			label1 = labelCommonObj.GetComponent<ITextMeshProUGUIAdapter>();
			label2 = labelVipObj.GetComponent<ITextMeshProUGUIAdapter>();
			inited = true;
		}
	}
}
