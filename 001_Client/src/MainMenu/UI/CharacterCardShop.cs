/*
 * Shows one hero card tile: Set fills in the icon, name, owned and needed cards, level and price,
 * and shows a locked marker instead of the level when the level is 0. A buy click raises
 * OnBuyClicked with the item name from the last Set.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using Client.Game;

namespace Client.MainMenu.UI
{
	internal class CharacterCardShop : MonoBehaviour
	{ 		
		[SerializeField]
		private Image icon;

		[SerializeField]
		private GameObject levelLabelObj;

		[SerializeField]
		private GameObject cardsLabelObj;

		[SerializeField]
		private GameObject costLabelObj;

		[SerializeField]
		private GameObject nameLabelObj;

		[SerializeField]
		private Button buyButton;

		[SerializeField]
		private GameObject lockedObj;

		private ITextMeshProUGUIAdapter levelLabel;
		private	ITextMeshProUGUIAdapter cardsLabel;
		private	ITextMeshProUGUIAdapter costLabel;
		private	ITextMeshProUGUIAdapter nameLabel;
		/// <summary>
		/// Built by Set from the CharacterType value, for example Character2; it is null until Set
		/// runs, and the buy event passes it unchanged.
		/// </summary>
		private string curItemName;

		public event Action<string> OnBuyClicked;

		public void Set(CharacterType charType, int cardsCount, int cardsNeed, int level, int cost)
		{
			InitLabels();
			
			int charIndex = (int)charType;
			curItemName = $"Character{charIndex}";
			bool isUnlocked = level != 0;
			
			lockedObj.SetActive(!isUnlocked);
			levelLabel.GameObject.SetActive(isUnlocked);
			
			icon.sprite = Resources.Load<Sprite>("UI/RewardIcons/" + curItemName);
			// Example: 7 owned and 20 needed shows 7/20; a hero at its last level is passed 0
			// needed and shows 7/0.
			cardsLabel.Text = $"{cardsCount}/{cardsNeed}";
			levelLabel.Text = LocalizationManager.GetFormat("levelCardLevelNum", level);
			costLabel.Text = cost.ToString();
			nameLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + curItemName);
		}

		private void InitLabels()
		{
			// The four adapters are fetched on the first Set and cached; checking levelLabel alone
			// guards them all.
			if(levelLabel != null) return;

			levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			cardsLabel = cardsLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			costLabel = costLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			nameLabel =  nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}

		private void Awake()
		{
			// The listener reads curItemName when clicked, so it always sends the item from the
			// latest Set.
			buyButton.onClick.AddListener(() => { OnBuyClicked?.Invoke(curItemName); });
		}
	}
}
