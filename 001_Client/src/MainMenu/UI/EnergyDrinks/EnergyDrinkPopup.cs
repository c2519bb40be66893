/*
 * Shows one character's energy: that character's icon and localized name, plus its energy value
 * and restore time on the slider. The list of drink items is left to itemsFiller. Filler events
 * and the close button are re-raised as the popup's own events. Awake wires these and selects
 * SpecialForce, so the popup shows that character until SetCharType picks another.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.EnergyDrinks
{
	sealed class EnergyDrinkPopup : MenuViewMonoBehaviour
	{
		public event Action<VirtualGoodInfo> OnPurchaseClick;
		public event Action<VirtualGoodInfo> OnUseClick;
		public event Action OnShowAdsClick;
		public event Action OnCloseClick;

		/// <summary>
		/// Array slots follow the CharacterType number, since SetCharType turns on
		/// iconObjects[(int)charType]; empty slots are skipped.
		/// </summary>
		[Header("0 - bigGuy")]
		[Header("1 - specialForce")]
		[Header("2 - scout")]
		[Header("3 - bandit (not active)")]
		[SerializeField]
		GameObject[] iconObjects
			= new GameObject[Enum.GetValues(typeof(CharacterType)).Length];

		[SerializeField]
		EnergyDrinkItemsFiller itemsFiller;
		[SerializeField]
		EnergySlider energySlider;

		[SerializeField]
		GameObject nameLabelObj;
		[SerializeField]
		Button closeButton;

		ITextMeshProUGUIAdapter nameLabel;

		CharacterData[] charData = new CharacterData[0];
		/// <summary>
		/// -1 means nothing is selected yet, so the first SetCharType always runs.
		/// </summary>
		int characterIndex = -1;

		public void SetCharType(CharacterType charType)
		{
			int newIndex = (int)charType;
			// Choosing the same type again refreshes neither name nor energy.
			if (characterIndex == newIndex)
			{
				return;
			}

			characterIndex = newIndex;

			for (int i = 0; i < iconObjects.Length; ++i)
			{
				if(iconObjects[i] != null)
				{
					iconObjects[i].SetActive(characterIndex == i);
				}
			}

			UpdateEnergy();

			InitLabels();
			nameLabel.Text = LocalizationManager.GetLocalizedValue("charName" + charType.ToString());
		}

		public CharacterType GetCharType()
		{
			return (CharacterType)characterIndex;
		}

		public void SetAdsRewardAvailableTime(DateTime dateTime)
		{
			itemsFiller.SetAdsRewardAvailableTime(dateTime);
		}

		public void SetVirtualGoods(VirtualGoodsInfo vGoodsInfo)
		{
			itemsFiller.SetVirtualGoods(vGoodsInfo);
			itemsFiller.Refresh();
		}

		public void SetCharacterData(CharacterData[] characterData)
		{
			// Arrays are compared by reference, so passing the same instance again skips the
			// refresh even if its contents changed.
			if (charData == characterData)
			{
				return;
			}

			charData = characterData;
			UpdateEnergy();
		}

		public override void Show()
		{
			base.Show();
			// The last sibling draws over its siblings in uGUI, keeping the popup on top.
			transform.SetAsLastSibling();
		}

		public override void Hide()
		{
			base.Hide();
		}

		void UpdateEnergy()
		{
			// Data may not cover the selected index yet: index 2 with a two-element array is
			// skipped until fuller data arrives.
			if (charData == null || charData.Length <= characterIndex || characterIndex < 0
				|| charData[characterIndex] == null)
			{
				return;
			}
			energySlider.Set(charData[characterIndex].energy, charData[characterIndex].GetEnergyRestoredTime());
		}

		void InitLabels()
		{
			if(nameLabel != null)
			{
				return;
			}

			nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}

		#region Monobehaviour
		void Awake()
		{
			InitEvents();

			// With characterIndex at -1 this always applies, so icon and name start in a defined
			// state.
			SetCharType(CharacterType.SpecialForce);
		}
		#endregion

		#region Init
		void InitEvents()
		{
			itemsFiller.OnPurchaseClick += (vGood) =>
			{
				OnPurchaseClick?.Invoke(vGood);
			};
			itemsFiller.OnUseClick += (vGood) =>
			{
				OnUseClick?.Invoke(vGood);
			};
			itemsFiller.OnShowAdsClick += () =>
			{
				OnShowAdsClick?.Invoke();
			};

			closeButton.onClick.AddListener(() =>
			{
				OnCloseClick?.Invoke();
			});
		}
		#endregion
	}
}
