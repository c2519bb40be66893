/*
 * Parameterless callback type for closing a skill upgrade.
 */
namespace Client.MainMenu.UI.CharacterCustomization
{
    public delegate void UpgradeSkillClose();
}
