/*
 * Looks up sprites by name inside sprite atlases loaded from Unity Resources, keyed by an enum.
 * GetSprite loads the atlas through GetAtlas on every call and logs a warning when it gets no
 * sprite back.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Client.UI
{
    public enum AtlasName
    {
        CharacterCustomization,
        Buffs,
        Characters,
        CharacterStatsIcons,
        ChestIcons,
        LeagueIcons,
        Achievements,
        SeasonRewardCards,
        Shop,
        GameNotifications,
        PickUpIcons,
        QuestCampaign,
        RewardIcons,
        SkillSlots,
        VGoods,
        GameItems
    }

    internal static class RuntimeAtlases
    {
        /// <summary>
        /// The enum member's name is appended directly, so AtlasName.Shop loads
        /// "Atlases/AtlasShop".
        /// </summary>
        private const string path = "Atlases/Atlas";

        internal static Sprite GetSprite(AtlasName atlas, string sprite)
        {
            // Because of the null-conditional, a missing atlas and a missing sprite both give null
            // and the same warning.
            var result = GetAtlas(atlas)?.GetSprite(sprite);
            if (result == null)
                Debug.LogWarning($"Failed to get sprite, atlas: {atlas}, sprite: {sprite}");

            return result;
        }

        /// <summary>
        /// Resources.Load returns null when no asset matches the path.
        /// </summary>
        internal static SpriteAtlas GetAtlas(AtlasName name) =>
            Resources.Load<SpriteAtlas>(path + name.ToString());
    }
}
