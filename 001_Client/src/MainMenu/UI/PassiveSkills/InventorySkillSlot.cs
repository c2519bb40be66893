/*
 * Shows one skill row in the skill inventory: the shared slot widget with its icon, the localized
 * name and description, the cost, and one of three buttons. SetSkill fills the row and, on first
 * use, looks up the labels by child path. The buttons and the slot widget report through the
 * OnClick event with the slot's current skill and slot number. SetInteractable switches the slot
 * and all three buttons together.
 */
using UnityEngine;
using UnityEngine.UI;

using Client.Network.Lobby.Skills;
using Client.UI;

using GameClient.UI.MainMenu;




namespace Client.MainMenu.UI.PassiveSkills
{
	class InventorySkillSlot : MonoBehaviour
	{
		#region fields
		[SerializeField]
		private SkillSlot	skillSlot;
		[SerializeField]
		private Button		unselectBtn;
		[SerializeField]
		private Button		selectBtn;
		[SerializeField]
		private Button		buyBtn;
		
		private bool				inited;

		private ITextMeshProUGUIAdapter	descrLabel;
		private ITextMeshProUGUIAdapter	costLabel;
		private ITextMeshProUGUIAdapter	nameLabel;
		#endregion




		#region events
		public event SkillSlotAction OnClick;
		#endregion




		#region public methods
		public void SetSkill(Skill skill)
		{
			// The label lookups and button listeners are set up once, on the first SetSkill.
			if(!inited)
				Init();

			skillSlot.SetSkill(skill);

			costLabel.Text	= skill.cost.ToString();
			descrLabel.Text	= LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
			nameLabel.Text	= LocalizationManager.GetLocalizedValue("skillName" + skill.Name);

			// The buttons follow ownership: an equipped skill shows unselect, an owned but
			// unequipped one shows select, and one with zero owned shows buy.
			unselectBtn.gameObject.SetActive(skill.isEquipped);
			selectBtn.gameObject.SetActive(!skill.isEquipped && skill.count > 0);
			buyBtn.gameObject.SetActive(skill.count == 0 );
		}

		public void SetInteractable(bool interactable)
		{
			skillSlot.Interactable = interactable;
			selectBtn.interactable = interactable;
			buyBtn.interactable = interactable;
			unselectBtn.interactable = interactable;
		}
		#endregion




		#region private methods
		private void Init()
		{
			inited		= true;

			descrLabel	= transform.FindChildComponent<ITextMeshProUGUIAdapter>("DescriptionText");
			costLabel	= transform.FindChildComponent<ITextMeshProUGUIAdapter>("BuyBtnObj/CostText");
			nameLabel	= transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");

			skillSlot.OnClick			+= OnClick;
			// The lambda reads OnClick and the slot's current skill when a button is pressed, so
			// all three buttons report whatever skill SetSkill last set.
			System.Action	clickLabmda	= ()=>{ OnClick(skillSlot.CurrentSkill, skillSlot.SlotNum); };
			buyBtn.onClick.AddListener(clickLabmda.Invoke);
			selectBtn.onClick.AddListener(clickLabmda.Invoke);
			unselectBtn.onClick.AddListener(clickLabmda.Invoke);
		}

		private void OnDestroy()
		{
			skillSlot.OnClick -= OnClick;
		}
		#endregion
		
	}
}
