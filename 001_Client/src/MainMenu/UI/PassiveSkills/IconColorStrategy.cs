/*
 * Base for icon tinting rules: SetIconColor skips a destroyed or missing icon and a null skill,
 * then lets the subclass pick the color.
 */
using Client.Network.Lobby.Skills;

using GameClient.UI.MainMenu;




namespace Client.MainMenu.UI.PassiveSkills
{
	public abstract class IconColorStrategy
	{
		public void SetIconColor(DownloadableIcon icon, Skill skill, bool buttonInteractable)
		{
			if(!icon || skill == null)
				return;
			
			SetIcon(icon, skill, buttonInteractable);
		}

		protected abstract void SetIcon(DownloadableIcon icon, Skill skill, bool buttonInteractable);
	}
}
