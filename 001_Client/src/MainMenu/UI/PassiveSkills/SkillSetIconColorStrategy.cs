/*
 * Tints skill-set slot icons by equip state alone: equipped skills show at full alpha, all others
 * at half.
 */
using UnityEngine;

using Client.Network.Lobby.Skills;

using GameClient.UI.MainMenu;




namespace Client.MainMenu.UI.PassiveSkills
{
	public class SkillSetIconColorStrategy : IconColorStrategy
	{
		protected override void SetIcon(DownloadableIcon icon, Skill skill, bool buttonInteractable)
		{
			float	alpha = skill.isEquipped ? 1.0f : 0.5f;
			icon.Color = new Color(1.0f, 1.0f, 1.0f, alpha);
		}
	}
}
