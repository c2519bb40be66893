/*
 * Callback that takes a character type and the vGoodName string for an upgrade.
 */
using Client.Game;

namespace Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade
{
    public delegate void UpgradeCharacter(CharacterType type, string vGoodName);
}
