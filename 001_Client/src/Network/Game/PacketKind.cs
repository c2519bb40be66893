/*
 * Lists the packet kinds that tag outgoing packets and select handlers for incoming ones. They
 * cover match setup and player, vehicle, bot, item and world state, plus the Ping, Pong and Echo
 * control messages.
 */
namespace Client.Network.Game {
    public enum PacketKind {
        /// <summary>
        /// Every member has an explicit value, so reordering or inserting members leaves existing
        /// numbers unchanged. Values such as 9 or 13 to 29 are unused, and a new kind needs a
        /// number not already taken.
        /// </summary>
        Init                = 1,
        GameState           = 2,
        ClientState         = 3,
        LootState           = 4,
        AvatarState         = 5,
        AvatarHit           = 6,
        DeathLog            = 7,
        GiveArmor           = 8,
        VehicleState        = 10,
        VehicleHit          = 11,             
        VehicleCollision    = 12,
        Equip               = 30,
        ResourcePickUp      = 31,
        ItemDropRequest     = 32,
        Medkit              = 40,
        Grenade             = 41,
        GrenadeInterruption = 42,             
        Mine                = 43,
        MineExplosion       = 44,
        ApplyBuff           = 45,
        TurretHit           = 46,
        RemainingTime       = 51,
        StartMatch          = 52,
        BotHit              = 61,
        RemoteBotHit        = 62,                
        BotState            = 63,
        BotDeathLog         = 64,
        AirdropOpen         = 65,
        FinishingHit        = 66,
        ChestOpen           = 70,
        ChestDrop           = 71,
        AnomalyGather       = 72,
        GameEvent           = 88,
        Sync                = 99,
        Ping                = 100,
        Pong                = 101,
        Echo                = 200
    }
}
