/*
 * Selects the in-progress quests and chapters whose completion conditions are met. Quests are
 * checked first, against event counters from the global game event manager. Chapters are then
 * checked against the finished status of their child quests. The result is a new collection of the
 * qualifying condition entities; entities without a matching config entry are skipped.
 */
using Client.Network.Lobby;
using UnityEngine.Assertions;

namespace Client.Lobby.QuestCampaign
{
	public class CanFinishEntitiesDefiner
	{
		
		public EntityCollection<ConditionEntity> GetCanFinishEntities(EntityCollection<ConfigEntity> config, EntityCollection<ConditionEntity> conditions)
		{
			EntityCollection<ConditionEntity> canFinshEntities = new EntityCollection<ConditionEntity>();

			// Null inputs give an empty collection rather than null.
			if (config == null || conditions == null) {
				return canFinshEntities;
			}

			foreach (ConditionEntity entityCond in conditions.GetEntities(EntityType.Quest))
			{
				if(entityCond.Status != EntityStatus.InProgress)
					continue;

				ConfigEntity entityConf = config.GetEntity(entityCond.ConfigId);
				if (entityConf == null || !GetIsQuestReadyToFinish(entityCond, entityConf))
					continue;

				canFinshEntities.AddEntity(entityCond);
			}
			foreach (ConditionEntity entityCond in conditions.GetEntities(EntityType.Chapter))
			{
				if(entityCond.Status != EntityStatus.InProgress)
					continue;

				ConfigEntity entityConf = config.GetEntity(entityCond.ConfigId);
				if (entityConf == null || !GetIsChapterReadyToFinish(entityCond, entityConf, conditions))
					continue;

				canFinshEntities.AddEntity(entityCond);
			}
			return canFinshEntities;
		}

		private bool GetIsQuestReadyToFinish(ConditionEntity entityCond, ConfigEntity entityConf)
		{
			if (entityConf.EventConditions == null || entityConf.EventConditions.Length == 0)
				return true;
			// Each configured condition needs a start snapshot at the same index; fewer snapshots
			// means the quest is not ready.
			if (entityCond.StartEventConditions == null || entityCond.StartEventConditions.Length < entityConf.EventConditions.Length)
				return false;

			for (int i = 0; i < entityConf.EventConditions.Length; i++) {
				EventCondition eventCond = entityConf.EventConditions [i];
				GameEventManager.GameEvent gameEvent;
                if(!Main.GameEventManager.TryGetDataByName(eventCond.eventName, out gameEvent))
					return false;
				EventCondition startEventCond = entityCond.StartEventConditions [i];
				// Progress is the current counter minus the amount recorded at start: counter 12,
				// start 5 and required 7 passes. An unknown event name fails the check.
				if (((long)(ulong)gameEvent.count - startEventCond.amount) < eventCond.amount)
					return false;
			}

			return true;
		}

		private bool GetIsChapterReadyToFinish(ConditionEntity entityCond, ConfigEntity entityConf, EntityCollection<ConditionEntity> conditions)
		{
			if (entityConf.ChildEntities == null || entityConf.ChildEntities.Length == 0)
				return true;

			for (int i = 0; i < entityConf.ChildEntities.Length; i++) {
				// Each child quest is found by the id built from this chapter's campaign id, with
				// the chapter's config id as chapter id. Every child must exist and be Finished.
				ConditionEntity child = ConditionEntity.GetCondition(EntityType.Quest, entityConf.ChildEntities[i], entityCond.ParentCampaignId, entityCond.ConfigId, conditions);
				if (child == null || child.Status != EntityStatus.Finished)
					return false;
			}

			return true;
		}

	}
}
