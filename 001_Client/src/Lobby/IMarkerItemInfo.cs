/*
 * Marker data for an item: its id, previous and current counts, and a new flag.
 */
namespace Client.Lobby
{
    public interface IMarkerItemInfo
    {
        int Id { get; }
        float LastCount { get; }
        float CurrentCount { get; }
        bool IsNew { get; }
    }
}
