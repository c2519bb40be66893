/*
 * Shows one energy drink entry: localized name, owned amount, energy amount, cost and icon, with
 * buy, use or watch-ad buttons and click events for each. Ad-reward goods run a countdown to
 * adsAvailableTime, ticked in Update. While time remains the countdown shows and the ad button is
 * off; at zero the receive label shows and the button turns on. SetVGood reuses the stored ad
 * time, so either setter can come first.
 */
using System;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.EnergyDrinks
{
	class EnergyDrinkObj : MonoBehaviour
	{
		public event Action OnPurchaseClick;
		public event Action OnUseClick;
		public event Action OnAdsButtonClick;

		const string iconsPath = "UI/RewardIcons/";

		[SerializeField]
		GameObject nameLabelObj;
		[SerializeField]
		GameObject quantityLabelObj;
		[SerializeField]
		GameObject energyAmountLabelObj;
		[SerializeField]
		GameObject costLabelObj;
		[SerializeField]
		GameObject adsTimerLabelObj;
		[SerializeField]
		GameObject adsReceiveLabelObj;
		[SerializeField]
		Button buyButton;
		[SerializeField]
		Button useButton;
		[SerializeField]
		Button adsButton;
		[SerializeField]
		DownloadableIcon icon;

		[SerializeField]
		bool canUse = true;

		/// <summary>
		/// Cached lazily by InitLabels from adapter components on the matching objects.
		/// </summary>
		ITextMeshProUGUIAdapter nameLabel;
		ITextMeshProUGUIAdapter quantityLabel;
		ITextMeshProUGUIAdapter energyAmountLabel;
		ITextMeshProUGUIAdapter costLabel;
		ITextMeshProUGUIAdapter adsTimerLabel;

		VirtualGoodInfo vGood;

		Timer adsTimer = new Timer();
		DateTime adsAvailableTime;

		public void SetAdsAvailableTime(DateTime time)
		{
			adsAvailableTime = time;
			UpdateTimer();
		}
		public void SetVGood(VirtualGoodInfo vGood)
		{
			this.vGood = vGood;

			InitLabels();
			nameLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + vGood.name);
			quantityLabel.Text = vGood.possessionAmount.ToString();
			energyAmountLabel.Text = LocalizationManager.GetLocalizedValue(vGood.name + "Amount");

			costLabel.Text = vGood.hardCurrencyCost.ToString();
			icon.DownloadIcon(iconsPath + vGood.name);

			UpdateTimer();

			SetButtons();
		}
		public VirtualGoodInfo GetVGood()
		{
			return vGood;
		}

		void InitLabels()
		{
			// nameLabel serves as the marker for all five labels.
			if(nameLabel != null)
			{
				return;
			}

			nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			quantityLabel = quantityLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			energyAmountLabel = energyAmountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			costLabel = costLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			adsTimerLabel = adsTimerLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}
		void SetButtons()
		{
			// With canUse and an owned good, only Use shows. Otherwise ad-reward goods show Ads
			// and others show Buy. For example, canUse with zero owned and the ad tag gives only
			// Ads.
			bool hasVGood = vGood.possessionAmount != 0;
			bool isAdsRewardVGood = vGood.GetHasTag(VirtualGoodInfo.Tags.adsReward);

			buyButton.gameObject.SetActive(!isAdsRewardVGood
				&& (!hasVGood || !canUse));
			useButton.gameObject.SetActive(canUse && hasVGood);
			adsButton.gameObject.SetActive(isAdsRewardVGood
				&& (!canUse || !hasVGood));

			// Refreshes the timer and receive labels now instead of waiting for the next tick.
			SetAdsButton();
		}

		void Awake()
		{
			InitButtons();
			// Subscribed once in Awake; UpdateTimer only re-inits and restarts the same timer.
			adsTimer.OnTick += UpdateAdsLabel;
		}

		void Update()
		{
			adsTimer.Update();
		}

		#region Init
		void InitButtons()
		{
			buyButton.onClick.AddListener(() =>
			{
				OnPurchaseClick?.Invoke();
			});

			useButton.onClick.AddListener(() =>
			{
				OnUseClick?.Invoke();
			});

			adsButton.onClick.AddListener(() =>
			{
				OnAdsButtonClick?.Invoke();
			});
		}
		#endregion

		#region Update Adds Timer
		void UpdateTimer()
		{
			// Goods without the ad tag leave the timer as it was.
			if (vGood.GetHasTag(VirtualGoodInfo.Tags.adsReward))
			{
				adsTimer.Init(adsAvailableTime);
				adsTimer.Start();
			}
		}

		void UpdateAdsLabel()
		{
			var time = adsTimer.GetTimeLeft();

			// A tick may arrive before SetVGood has cached the labels.
			InitLabels();

			// Hours are shown as HH:MM, otherwise MM:SS: 1h05m30s shows "01:05" and 4m07s shows
			// "04:07". TimeSpan.Hours is only the hour part, so whole days do not appear.
			if (time.Hours != 0)
			{
				adsTimerLabel.Text = string.Format("{0:00}:{1:00}", time.Hours, time.Minutes);
			}
			else
			{
				adsTimerLabel.Text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
			}

			SetAdsButton();

			// Stops only after one last update has shown 00:00 and enabled the button.
			if (time == TimeSpan.Zero)
			{
				adsTimer.Stop();
			}
		}
		void SetAdsButton()
		{
			var time = adsTimer.GetTimeLeft();
			// Only exactly zero counts as ready.
			adsTimerLabel.GameObject.SetActive(time > TimeSpan.Zero);
			adsReceiveLabelObj.SetActive(time == TimeSpan.Zero);
			adsButton.interactable = time == TimeSpan.Zero;
		}
		#endregion
	}
}
