/*
 * Adds filtering by both entity type and status over the base per-type dictionaries; null entries
 * are skipped.
 */
using System.Linq;

namespace Client.Lobby.QuestCampaign
{
	public class ConditionEntityCollection : EntityCollection<ConditionEntity>
	{
		public ConditionEntity[] GetEntities(EntityType type, EntityStatus status)
		{
			if (entities == null) {
				return new ConditionEntity[0];
			}
			
			return entities[(int)type].Values.Where(e => e != null && e.Status == status).ToArray();
		}
	}
}
