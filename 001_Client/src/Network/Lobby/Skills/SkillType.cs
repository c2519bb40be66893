/*
 * Splits skills into active and passive kinds.
 */
namespace Client.Network.Lobby.Skills {
    public enum SkillType {
        Active,
        Passive
    }
}
