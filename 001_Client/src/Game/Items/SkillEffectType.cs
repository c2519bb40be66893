/*
 * Categories of skill effect, with None as the zero value.
 */
namespace Client.Game.Items
{
    public enum SkillEffectType
    {
        None,
        Damage,
        Control,
        Movement,
        Defence,
        Support,
        Passive,
        Ultimative
    }
}
