namespace Client.Game
{
    /// <summary>
    /// Delegate for avatar hit event. When called, the local avatar
    /// is considered a victim.
    /// </summary>
    /// <param name="shooterAvatarId">Avatar id of the shooter.</param>
    /// <param name="victimAvatarId">Victim avatar id.</param>
    /// <param name="weaponId">Id  of the weapon, used to make a shot.</param>
    /// <param name="damage">Amount of damage, that the shot would deal, the player
    /// was not wearing any protection.</param>
    /// <param name="buffApplied">Whether the shot samaged local player or was
    /// totally nullified by the buffs, not allowing the hit to happen.</param>
    public delegate void LocalAvatarHit(
        int shooterAvatarId,
        int victimAvatarId,
        int weaponId,
        int damage,
        bool buffApplied);
}
