/*
 * Callback for upgrading the named skill of a character type.
 */
using Client.Game;

namespace Client.MainMenu.UI.CharacterCustomization
{
    public delegate void UpgradeSkill(CharacterType type, string skillName);
}
