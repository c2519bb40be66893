/*
 * Builds the scrollable skill inventory list as a pool of InventorySkillSlot rows, one for each
 * entry in the global booster table. Init reuses rows already in the list, takes more from the
 * pool or instantiates them, and returns extra rows to the pool. The header shows how many equip
 * slots are taken. Every row click is re-raised as OnSlotClick with TargetSlot instead of the
 * row's own index. Show and Hide toggle the object and raise OnSetActive only when the state
 * really changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Client.Network.Lobby.Skills;
using Client.UI;




namespace Client.MainMenu.UI.PassiveSkills
{
	delegate void SkillSlotAction(Skill skill, int slot);

	class PassiveSkillsInventory : MonoBehaviour
	{
		#region fields
		[SerializeField]
		private InventorySkillSlot	skillSlotPrefab;
		[SerializeField]
		private VerticalLayout		slotsGrid;
		[SerializeField]
		private Button				closeButton;
		[SerializeField]
		private ScrollRect			scrollRect;

		private ITextMeshProUGUIAdapter	equippedCountLabel;

		private bool				inited;

		private Queue<InventorySkillSlot>	unusedSkillsPool = new Queue<InventorySkillSlot>();
		private List<InventorySkillSlot>	skills = new List<InventorySkillSlot>();
		#endregion




		#region properties
		public int TargetSlot { get; set; }
		#endregion




		#region events
		public event SkillSlotAction OnSlotClick;
		public event System.Action<bool> OnSetActive;
		#endregion




		#region public methods
		public void Init(int slotsCount, int emptySlotsCount)
		{
			if(!inited)
				Init();

			// Rows from index booster-count onward go back to the pool, so the list never holds
			// more rows than there are boosters.
			Clear(SkillSystem.boosters.Count);

			int count = 0;
			bool isInteractable = emptySlotsCount > 0;
			foreach(var boosterInfo in SkillSystem.boosters)
			{
				Skill skill = boosterInfo.Value;

				InventorySkillSlot iSlot;
				if(skills.Count > count)
				{
					iSlot = skills[count];
				}
				else
				{
					iSlot = GetSlotPrefab();
				}
				
				// With no empty slot left, a row stays usable only to unequip an equipped skill or
				// to buy one that isn't owned.
				iSlot.SetInteractable(isInteractable || skill.isEquipped || skill.count == 0);
				iSlot.SetSkill(skill);
				count++;
			}

			slotsGrid.Rebuild();

			// Example: 4 slots with 1 empty gives "3 / 4".
			int equippedSlotsCount = slotsCount - emptySlotsCount;
			equippedCountLabel.Text = string.Format("{0} / {1}", equippedSlotsCount.ToString(), slotsCount.ToString());
		}

		public void Show()
		{
			if(gameObject.activeSelf == true)
				return;

			gameObject.SetActive(true);
			OnSetActive?.Invoke(true);
		}

		public void Hide()
		{
			if(gameObject.activeSelf == false)
				return;

			gameObject.SetActive(false);
			OnSetActive?.Invoke(false);
		}
		#endregion




		#region private methods
		private InventorySkillSlot GetSlotPrefab()
		{
			InventorySkillSlot iSlot;
			if(unusedSkillsPool.Count > 0)
			{
				iSlot = unusedSkillsPool.Dequeue();
				iSlot.transform.SetParent(slotsGrid.transform, false);
			}
			else
			{
				iSlot			= Instantiate(skillSlotPrefab, slotsGrid.transform, false);
				// The handler is attached only when a row is instantiated. Pooled rows keep it, so
				// reused rows are not subscribed twice.
				iSlot.OnClick	+= (skill, slot)=>{ OnSlotClick.Invoke(skill, TargetSlot); };
			}

			iSlot.SetInteractable(true);
			iSlot.gameObject.SetActive(true);

			skills.Add(iSlot);

			return iSlot;
		}

		private void Clear(int startIndex)
		{
			while(startIndex < skills.Count)
			{
				InventorySkillSlot iSlot = skills[startIndex];

				iSlot.gameObject.SetActive(false);
				// Parked rows move out of the grid to its parent, so the layout rebuild leaves
				// them out.
				iSlot.transform.SetParent(slotsGrid.transform.parent, false);
				unusedSkillsPool.Enqueue(iSlot);
				skills.RemoveAt(startIndex);
			}
		}

		private void Init()
		{
			inited				= true;

			equippedCountLabel	= transform.FindChildComponent<ITextMeshProUGUIAdapter>("Background/EquippedCountText");

			closeButton.onClick.AddListener(()=>{ Hide(); });
		}

		private void OnDestroy()
		{
			OnSlotClick = null;
		}
		#endregion
	}
}
