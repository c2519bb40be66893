/*
 * Sets the popup's header and text from the localized character name and character description for
 * the given character type.
 */
using Client.Game;
using Client.Lobby.CharCustomization;

namespace Client.MainMenu.UI.CharacterCustomization
{
    public class SkinDescription : ItemInfoText
    {
        public void Set(CharacterType characterType)
        {
            var header = LocalizationManager.GetLocalizedValue("charName" + characterType);
            var skinDescKey = LocalizationManager.GetLocalizedValue("charDesc" + characterType);
            Set(header, skinDescKey);
        }
    }
}
