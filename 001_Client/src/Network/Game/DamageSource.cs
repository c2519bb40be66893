namespace Client.Network.Game
{
    /// <summary>
    /// Sources, that are not attributed to specific players in the game,
    /// that are used to communicate the damage, taken by a player, that
    /// is not inflicted by other players, but rather the zone, the height,
    /// the vehicle and so on.
    /// </summary>
    public enum DamageSource : int
    {
        /// <summary>
        /// All values are negative.
        /// </summary>
        Zone = -1,
        Height = -2,
        Vehicle = -3,
        VehicleExplosion = -4,
        Airdrop = -5,
        Finishing = -6,
        Disconnect = -7
    }
}
