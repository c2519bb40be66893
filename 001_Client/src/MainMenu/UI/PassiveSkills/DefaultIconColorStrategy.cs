/*
 * Draws a skill icon fully opaque, or at half alpha when the player owns none of the skill or its
 * button is disabled.
 */
using UnityEngine;

using Client.Network.Lobby.Skills;

using GameClient.UI.MainMenu;




namespace Client.MainMenu.UI.PassiveSkills
{
	public class DefaultIconColorStrategy : IconColorStrategy
	{
		protected override void SetIcon(DownloadableIcon icon, Skill skill, bool buttonInteractable)
		{
			float alpha = 1.0f;
			if(skill.count == 0 || !buttonInteractable)
				alpha = 0.5f;

			icon.Color = new Color(1.0f, 1.0f, 1.0f, alpha);
		}
	}
}
