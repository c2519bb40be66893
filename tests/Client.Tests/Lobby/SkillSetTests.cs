/*
 * Exercises slot handling in the skill set: placing skills in a chosen slot or the first free one,
 * refusing an extra skill when the set is full, replacing an occupant, unequipping by code and
 * resizing from an array.
 */
using Client.Network.Lobby.Skills;
using Xunit;

namespace Client.Tests.Lobby {
	public class SkillSetTests {
		/// <summary>
		/// Only the code and item id are filled in; the later asserts expect the display name to be
		/// the code without its skill_ prefix.
		/// </summary>
		static Skill NewSkill(string code, int itemId) {
			return new Skill { Code = code, itemId = itemId };
		}

		[Fact]
		public void SkillsFillTheFirstEmptySlotAndAFullSetRefuses() {
			var set = new SkillSet();
			var skills = new[] { NewSkill("skill_a", 1), NewSkill("skill_b", 2), NewSkill("skill_c", 3), NewSkill("skill_d", 4) };
			set.SetSkillInSlot(skills[0], 2);
			// A slot of -1 asks for the first empty slot, so b lands in slot 0 while a sits in
			// slot 2, leaving two of four slots empty.
			set.SetSkillInSlot(skills[1], -1);
			Assert.Same(skills[1], set.GetSkill(0));
			Assert.Equal(2, set.EmptySlotsCount);

			set.SetSkillInSlot(skills[2], -1);
			set.SetSkillInSlot(skills[3], -1);
			Assert.False(set.HasEmptySlot);
			var extra = NewSkill("skill_e", 5);
			// With every slot taken, a -1 request is expected to change nothing.
			set.SetSkillInSlot(extra, -1);
			Assert.False(extra.isEquipped);
			Assert.False(set.HasSkill(extra));

			// An explicit slot replaces its occupant and unequips it; index 4 is past the end and
			// reads as null.
			set.SetSkillInSlot(extra, 2);
			Assert.False(skills[0].isEquipped);
			Assert.True(set.HasSkill(extra));
			Assert.Equal(" b, c, e, d", set.ToString());
			Assert.Null(set.GetSkill(4));
		}

		[Fact]
		public void UnequipMatchesByCodeAndSetSkillsResizes() {
			var set = new SkillSet();
			var skill = NewSkill("skill_a", 1);
			set.SetSkillInSlot(skill, 1);
			int version = set.Version;

			// This is a different instance that shares only the code, yet it still clears slot 1
			// and raises Version.
			set.UnequipSkill(NewSkill("skill_a", 9));
			Assert.Null(set.GetSkill(1));
			Assert.True(set.Version > version);
			Assert.Equal(4, set.EmptySlotsCount);

			var kept = NewSkill("skill_k", 2);
			// The slot count follows the array length, and the null entry stays empty.
			set.SetSkills(new[] { kept, null });
			Assert.Equal(2, set.SlotsCount);
			Assert.True(kept.isEquipped);
			Assert.Equal(1, set.EmptySlotsCount);
			Assert.Equal("a", skill.Name);
		}
	}
}
