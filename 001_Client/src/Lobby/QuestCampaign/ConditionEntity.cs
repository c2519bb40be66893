/*
 * Tracks a player's state for one quest, chapter or campaign, linked to its config entry by
 * ConfigId. Ids are derived from the parent chain and the config id, so a condition can be found
 * from config data alone.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
	public class ConditionEntity : Entity
	{
		public string ConfigId{ get; set; }
		public string ParentChapterId{ get; set; }
		public string ParentCampaignId{ get; set; }
		public EntityStatus Status{ get; set; }
		public DateTime EndTime{ get; set; }
		public EventCondition[] StartEventConditions { get; set; }

		/// <summary>
		/// Campaigns drop both parent ids and chapters drop the chapter id before the strings are
		/// concatenated and hashed; null parts concatenate as empty.
		/// </summary>
		public static string CreateId(EntityType type, string entityConfigId, string parentCampaignId, string parentChapterId)
		{
			if (type == EntityType.Campaign) {
				parentChapterId = null;
				parentCampaignId = null;
			}

			if (type == EntityType.Chapter) {
				parentChapterId = null;
			}

			return (parentCampaignId + parentChapterId + entityConfigId).GetHashCode().ToString();
		}

		public static ConditionEntity GetCondition(EntityType type, string entityConfigId, string parentCampaingId, string parentChapterId, EntityCollection<ConditionEntity> conditions)
		{
			if (conditions == null)
				return null;
			string id = CreateId (type, entityConfigId, parentCampaingId, parentChapterId);
			ConditionEntity condition = conditions.GetEntity (id);
			return condition;
		}

		/// <summary>
		/// Returns true when there is no config or no config entry; otherwise returns the config
		/// entry's GetIsLocked result.
		/// </summary>
		public bool GetIsUnlocked(EntityCollection<ConfigEntity> config, EntityCollection<ConditionEntity> conditions, out int constraintIndex, out ConfigEntity constraintEntity, out DateTime unlockTime)
		{
			constraintIndex = -1;
			constraintEntity = null;
			unlockTime = default(DateTime);
			if (config == null)
				return true;
			ConfigEntity configEntity = config.GetEntity (ConfigId);
			if (configEntity == null) {
				return true;
			}
			return configEntity.GetIsLocked (ParentCampaignId, ParentChapterId, conditions, config, out constraintIndex, out constraintEntity, out unlockTime);
		}
	}
}
