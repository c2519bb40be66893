/*
 * The paths are relative to a Resources folder and leave out the file extension, which is the form
 * Resources.Load takes; a prefab that is moved or renamed makes that load return null.
 */
namespace Client.UI
{
    /// <summary>
    /// Resources paths of the HUD prefabs that are loaded by path.
    /// </summary>
    internal static class ResourcesInfo
    {
        internal const string objNamePopupPrefabPath = "Prefabs/UI/HUD/ObjNamePopup";
        internal const string steerJoystickPrefabPath = "Prefabs/UI/HUD/SteerJoystick";
        internal const string respawnTimerPrefabPath = "Prefabs/UI/HUD/RespawnTimer";
        internal const string playerZoneSchemePrefabPath = "Prefabs/UI/HUD/PlayerZoneScheme";
        internal const string playerDamagedImgPrefabPath = "Prefabs/UI/HUD/PlayerDamagedImage";
        internal const string lootPickupViewPrefabPath = "Prefabs/UI/HUD/LootPickupView";
        internal const string roundPrefabPath = "Prefabs/UI/HUD/Round";
    }
}
