/*
 * Reload indicator contract: it toggles reloading for a slot, sets progress and updates.
 */
namespace Client.Game.HUD.ReloadingIndicator
{
    internal interface IReloadingIndicatorImpl
    {
        void SetReloading(bool isReloading, int slot);
        void SetReloadingProgress(float val);
        void Update();
    }
}
