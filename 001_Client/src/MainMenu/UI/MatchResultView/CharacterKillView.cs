/*
 * Shows kill progress toward a character's next goal. Two sliders share one maximum: the old
 * slider marks kills before the match and the new slider marks kills after it. One label shows the
 * gain and another shows the new total over the goal.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.MatchResultView
{
	public class CharacterKillView : MonoBehaviour
	{
		[SerializeField] private Slider progressNewSlider;
		[SerializeField] private Slider progressOldSlider;
		[SerializeField] private GameObject killCountObj;
		[SerializeField] private GameObject progressLabelObj;
		[SerializeField] private GameObject levelUpAvailableObj;

		private ITextMeshProUGUIAdapter killCountText;
		private ITextMeshProUGUIAdapter progressText;

		public void SetKills(int newCount, int oldCount, int needed)
		{
			Init();
			// Both sliders get the same maximum so their fills line up. For example, old 4, new 7
			// and needed 10 give "+3" and "7/10".
			progressNewSlider.maxValue = progressOldSlider.maxValue = needed;
			progressOldSlider.value = oldCount;
			progressNewSlider.value = newCount;
			killCountText.Text = "+" + (newCount - oldCount);
			progressText.Text = string.Format("{0}/{1}", newCount, needed);
			levelUpAvailableObj.SetActive(newCount >= needed);
		}

		private void Init()
		{
			// killCountText doubles as the init flag, so the lookups run only on the first
			// SetKills.
			if (killCountText != null)
				return;

			killCountText = killCountObj.GetComponent<ITextMeshProUGUIAdapter>();
			progressText = progressLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}
	}
}
