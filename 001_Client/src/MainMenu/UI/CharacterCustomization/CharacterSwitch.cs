/*
 * Keeps the current character and sets the left and right switch buttons to the neighbouring
 * CharacterType values, skipping Bandit. Awake wires both buttons so that a click makes that
 * button's character current and then raises OnCharacterSwitchClick.
 */
using Client.Game;
using Client.Lobby;
using System;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
	class CharacterSwitch: MonoBehaviour
	{
		[SerializeField]
		private CharacterSwitchButton btnLeft;
		[SerializeField]
		private CharacterSwitchButton btnRight;
		[SerializeField]
		private CharacterType defaultChar;

		public event Action OnCharacterSwitchClick;

		public CharacterType CharacterType { get; private set; }

		int charactersCount = Enum.GetValues(typeof(CharacterType)).Length;
		int banditIndex = (int)CharacterType.Bandit;
		private VirtualGoodsInfo virtualGoods;


		public void SetVirtualGoods(VirtualGoodsInfo virtualGoods)
		{
			this.virtualGoods = virtualGoods;
		}

		public void SetCharacter(CharacterType charType)
		{
			// Bandit is never made current. The call leaves the buttons and CharacterType
			// unchanged.
			if (charType == CharacterType.Bandit)
			{
				return;
			}

			int indexLeft = (int)charType - 1;
			int indexRight = (int)charType + 1;
			// Only the right neighbour jumps over Bandit, so when Bandit directly follows
			// charType, the button shows the value after it.
			if (indexRight == banditIndex)
			{
				indexRight++;
			}

			SetButton(btnLeft, indexLeft);
			SetButton(btnRight, indexRight);

			CharacterType = charType;
		}

		public void SetDefaultCharacter()
		{
			SetCharacter(defaultChar);
		}

		void SetButton(CharacterSwitchButton btn, int charType)
		{
			// A button is shown only for indices 0 through charactersCount - 2. For example, index
			// -1 next to the first value hides the left button.
			btn.gameObject.SetActive(charType > -1 && charType < charactersCount - 1);
			if (!btn.gameObject.activeSelf)
			{
				return;
			}

			var type = (CharacterType)charType;
			
			btn.SetCharacter(type).SetIsUnlocked(true);
		}

		private void Awake()
		{
			InitButtons();
		}

		void InitButtons()
		{
			btnLeft.OnClick += () =>
			{
				SetCharacter(btnLeft.CharType);
				OnCharacterSwitchClick?.Invoke();
			};
			btnRight.OnClick += () =>
			{
				SetCharacter(btnRight.CharType);
				OnCharacterSwitchClick?.Invoke();
			};
		}
	}
}
