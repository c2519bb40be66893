/*
 * Effects contract for 3D menu items that toggles their unlocked and selected looks.
 */
namespace Client.MainMenu.CustomizationItems3d
{
    internal interface IMenu3dItemEffects
    {
        void SetUnlocked(bool unlocked);
        void SetSelected(bool selected);
    }
}
