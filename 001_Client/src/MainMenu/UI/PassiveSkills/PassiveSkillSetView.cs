/*
 * Fills the fixed row of equipped-skill slots from the global booster table and forwards slot
 * clicks. Start gives each slot its equip-state tint, its index and a click handler that re-raises
 * OnSlotClick. SetSkillSet then redraws the slots only when the skill set's version changes, and
 * returns true when it did.
 */
using UnityEngine;
using Client.Network.Lobby.Skills;




namespace Client.MainMenu.UI.PassiveSkills
{
	class PassiveSkillSetView : MonoBehaviour
	{
		#region fields
		public event SkillSlotAction OnSlotClick;

		[SerializeField]
		private SkillSlot[]	skillSlots;

		private int			skillSetVer;
		#endregion




		#region public methods
		public bool SetSkillSet(SkillSet skillSet)
		{
			if(skillSet == null)
				return false;

			// The same version as the last draw means nothing changed, so the slots are left as
			// they are and false is returned.
			if(skillSet.Version == skillSetVer)
				return false;

			skillSetVer = skillSet.Version;

			int index = 0;
			// Boosters are placed in table order. Boosters past the last slot are dropped, and
			// slots past the last booster keep their old skill.
			foreach(var boosterInfo in SkillSystem.boosters)
			{
				if(index >= skillSlots.Length)
					return true;

				skillSlots[index++].SetSkill(boosterInfo.Value);
			}

			return true;
		}

		/// <summary>
		/// The last child holds the slot frames, and every other child is switched the opposite
		/// way.
		/// </summary>
		public void SetTutorialFrameOn(bool frameOn)
		{
			//turn off booster slots and icons
			for(int i=0; i<transform.childCount-1; i++)
				transform.GetChild(i).gameObject.SetActive(!frameOn);
			//but turn on slot's frames
			transform.GetChild(transform.childCount-1).gameObject.SetActive(frameOn);
		}
		#endregion




		#region private methods
		void Start()
		{
			InitSkillSlots();
		}

		private void InitSkillSlots()
		{
			for(int i=0; i<skillSlots.Length; i++)
			{
				SkillSlot slot = skillSlots[i];

				if(!slot)
				{
					Debug.LogError("Skill slot doesn't set!");
					return;
				}

				slot.SetIconColorStrategy(new SkillSetIconColorStrategy());
				slot.SlotNum = i;

				slot.OnClick += (Skill sk, int sl)=>
				{
					OnSlotClick?.Invoke(sk, sl); 
				};
			}
		}

		private bool GetIsSkillInSlot(Skill skill)
		{
			foreach(var slot in skillSlots)
			{
				if(slot.CurrentSkill != null && slot.CurrentSkill.itemId == skill.itemId)
					return true;
			}

			return false;
		}
		#endregion
	}
}
