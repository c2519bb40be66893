/*
 * Callback signature that reports a new locked state for one lock category.
 */
namespace Client.MainMenu.UI.ComponentLocker {
    public delegate void ComponentsLockerAction(LockCategory category, bool locked);
}
