namespace Client.Game.Zone
{
    /// <summary>
    /// Server states.
    ///
    /// What all of this means:
    /// First state: all new zones are blue, means we need to either add a new one, or move an existing one.
    /// Second state: all additions made and moves are finished, all new zones are made red, all moved zones are red.
    /// Third state: we need to resize and move to the final position all red zones.
    /// </summary>
    public enum ZoneState
    {
        /// <summary>
        /// Values follow the order of the stages described above.
        /// </summary>
        Blue,
        BlueRedStatic,
        BlueRedDynamic,
        ZoneLimited,
        /// <summary>
        /// Before the first zone: the match still waits for its players.
        /// </summary>
        WaitPlayers
    }
}
