/*
 * Fills the inherited title and description from localization keys built by prefixing the skill
 * name.
 */
namespace Client.MainMenu.UI.CharacterCustomization
{
	internal class SkillDescription : ItemInfoText
	{
		public void Set(string skillName)
		{
			var title = LocalizationManager.GetLocalizedValue("skillName" + skillName);
			var description = LocalizationManager.GetLocalizedValue("skillDesc" + skillName);
			Set(title, description);
		}
	}
}
