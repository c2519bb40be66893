/*
 * Server stack condition: normal, planned work or crash.
 */
namespace Client.Network.Lobby {
    public enum StackStatus {
        Normal,
        PlannedWork,
        Crash
    }
}
