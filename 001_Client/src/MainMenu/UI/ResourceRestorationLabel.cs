/*
 * Shows an amount that refills linearly from a starting value up to MaxAmount by a given UTC time.
 * Awake hooks the timer's tick to the recalculation, and Update drives the timer each frame. Set
 * restarts the fill from a new amount and charge time.
 */
namespace Client.MainMenu.UI
{
	using UnityEngine;
	using System;
	
	using Client.UI;

	internal class ResourceRestorationLabel : MonoBehaviour
	{
		[SerializeField]
		private GameObject labelObj;
		[SerializeField] 
		private string maxEnergyColorCode = "#ff0000ff";
		[SerializeField]
		private string curEnergyLabelColorCode = "#000000ff";
		[SerializeField]
		private int maxAmount = 100;
		[SerializeField]
		private bool showMaxAmount = true;
		private Timer timer = new Timer();
		private ITextMeshProUGUIAdapter label;
		private TimeSpan maxAmountTime;
		private int startAmount;

		public int MaxAmount
		{
			get { return maxAmount; }
			set { maxAmount = Math.Max(0, value); }
		}

		public int CurrentAmount { get; private set; }

		public void Set(int curAmount, DateTime chargedTime)
		{
			startAmount = curAmount;
			maxAmountTime = chargedTime - DateTime.UtcNow;
			timer.Init(chargedTime);
			timer.Start();
		}

		private void Awake()
		{
            timer.OnTick += UpdateCurrentAmount;
		}

		private void Update()
		{
			timer.Update();
		}

		private void UpdateCurrentAmount()
		{
			var timeAfter = timer.GetTimeLeft();
			if (timeAfter == TimeSpan.Zero)
			{
				timer.Stop();
			}
			// This is the fraction of the fill window that has elapsed. With a start of 40, a max
			// of 100, a 600-second window and 300 seconds left, it is 0.5, which gives 70. A
			// zero-length window counts as full.
			float percentChargedTime = maxAmountTime.TotalSeconds == 0 ? 1 : (float)((maxAmountTime - timeAfter).TotalSeconds / maxAmountTime.TotalSeconds);
			float chargedValue = Mathf.Lerp(startAmount, maxAmount, percentChargedTime);
			// The label text is rebuilt only when the whole-number amount changes.
			if ((int)chargedValue == CurrentAmount)
			{
				return;
			}
			CurrentAmount = (int)chargedValue;
			UpdateLabel();
		}

		private void UpdateLabel()
		{
			if (label == null)
			{
				label = labelObj.GetComponent<ITextMeshProUGUIAdapter>();
			}
			if (showMaxAmount)
			{
				label.Text = string.Format("<color={0}>{1}/</color><color={2}>{3}</color>", curEnergyLabelColorCode, CurrentAmount, maxEnergyColorCode, maxAmount);
			}
			else
			{
				label.Text = string.Format("<color={0}>{1}</color>", curEnergyLabelColorCode, CurrentAmount);
			};
		}
	}
}
