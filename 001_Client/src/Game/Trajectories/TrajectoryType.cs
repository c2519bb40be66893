namespace Client.Game.Trajectories
{
    /// <summary>
    /// Only straight trajectories exist.
    /// </summary>
    public enum TrajectoryType
    {
        /// <summary>
        /// Used for Pistol, Rifle, AWP...
        /// </summary>
        Straight
    }
}
