/*
 * Popup for a locked skill that names the required specialization, shows its rarity, and moves
 * itself to a given height. Exactly one of its unlock and get-cards buttons is shown. Unlock
 * reports the specialization key stored by the last Set.
 */
using System;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Rarity = Client.Lobby.CharCustomization.Rarity;

namespace Client.MainMenu.UI.CharacterCustomization
{
	public class SkillLockedPopup : ItemInfoText
	{
		[SerializeField]
		private RarityObject rarityObject;

		[SerializeField]
		private RarityLabel rarityLabel;

		[SerializeField]
		private GameObject requiredSpecObj;

		[SerializeField]
		private Button unlockButton;
		
		[SerializeField]
		private Button getCardsButton;

		private ITextMeshProUGUIAdapter requiredSpecName;

		private string specName;

		public event Action<string> OnUnlockClick;
		public event Action OnGetCardsClick;

		public void Set(string specString, float y, bool canUnlock)
		{
			specName = specString;
			// The label component is resolved on the first Set and reused afterwards.
			if(requiredSpecName == null)
			{
				requiredSpecName = requiredSpecObj.GetComponent<ITextMeshProUGUIAdapter>();
			}

			unlockButton.gameObject.SetActive(canUnlock);
			getCardsButton.gameObject.SetActive(!canUnlock);

			// Only the final character is parsed, and it holds a 1-based level. For example, "X3"
			// gives name "X" and rarity index 2.
			var spec = specString.Substring(0, specString.Length - 1);
			var level = int.Parse(specString.Substring(specString.Length - 1)) - 1;
			requiredSpecName.Text = LocalizationManager.GetLocalizedValue(spec);
			rarityObject.SetRarity((Rarity)level);
			rarityLabel.SetRarity((Rarity)level);
			
			// Only the world-space y changes; x and z are kept.
			var pos = transform.position;
			pos.y = y;
			transform.position = pos;
		}

		protected override void Awake()
		{
			base.Awake();
			
			unlockButton.onClick.AddListener(() =>
			{
				OnUnlockClick?.Invoke(specName);
			});
			
			getCardsButton.onClick.AddListener(() =>
			{
				OnGetCardsClick?.Invoke();
            });
		}
	}
}
