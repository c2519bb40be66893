/*
 * Three passive ability kinds: max HP, max AP and starting armor.
 */
#region

#endregion

namespace Client.Network.Lobby {
    public enum PassiveAbilityType {
        MaxHP,
        MaxAP,
        StartArmor        
    }
}
