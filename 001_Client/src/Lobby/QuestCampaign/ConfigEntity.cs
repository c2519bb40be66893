/*
 * Static configuration for a quest-system entity: time limit, unlock constraints, children,
 * rewards, event conditions and sort order. GetIsLocked first honours any pending unlock time from
 * GetUnlockTime. It then checks finish-entity constraints against player conditions, reporting the
 * blocking constraint's index and entity through out parameters.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
	public class ConfigEntity : Entity
	{
		public TimeSpan TimeLimit{ get; set; }
		public UnlockConstraint[] UnlockConstraints{ get; set; }
		public DateTime UnlockTime{ get; set; }
		public string[] ChildEntities{ get; set; }
		public RewardInfo RewardInfo{ get; set; }
		public EventCondition[] EventConditions { get; set; }
		public int SortOrder{ get; set; }

		public bool GetIsLocked(string parentCampaignId, string parentChapterId, EntityCollection<ConditionEntity> conditions, EntityCollection<ConfigEntity> config, 
			out int constraintIndex, out ConfigEntity constraintEntity, out DateTime unlockTime)
		{
			constraintIndex = -1;
			constraintEntity = null;
			unlockTime = GetUnlockTime (out constraintIndex);
			if (UnlockConstraints == null)
				return false;		
			// A future unlock time locks the entity, and constraintIndex then points at that time
			// constraint.
			if (unlockTime > DateTime.Now)
				return true;
			for (int i = 0; i < UnlockConstraints.Length; i++) {
				constraintIndex = i;
				if (UnlockConstraints[i].constraintType == UnlockConstraintType.ReachTime)
					continue;
				// A finish constraint is met only when the referenced config entity exists and its
				// condition, looked up under this entity's parents, is Finished. An empty EntityId
				// is ignored.
				if (UnlockConstraints[i].constraintType == UnlockConstraintType.FinishEntity && UnlockConstraints[i].constraintObj is EntityConstraintObj) {
					EntityConstraintObj constraintObj =  (EntityConstraintObj)UnlockConstraints[i].constraintObj;
					if (!String.IsNullOrEmpty (constraintObj.EntityId)) {
						constraintEntity = config.GetEntity (constraintObj.EntityId);
						if (constraintEntity == null)
							return true;
						ConditionEntity condition = ConditionEntity.GetCondition (constraintEntity.Type, constraintEntity.Id, parentCampaignId, parentChapterId, conditions);
						if ( condition == null || condition.Status != EntityStatus.Finished) {
							return true;
						}
					}
				}
			}
			// Out values are reset so callers see no blocking constraint when the entity is
			// unlocked.
			constraintEntity = null;
			constraintIndex = -1;
			return false;
		}

		/// <summary>
		/// Returns the first ReachTime constraint's time only while it is still in the future. An
		/// elapsed time or a wrong object type returns default and stops the scan.
		/// </summary>
		public DateTime GetUnlockTime(out int constraintIndex){
			constraintIndex = -1;
			if (UnlockConstraints == null)
				return default(DateTime);
			for (int i = 0; i < UnlockConstraints.Length; i++) {
				if (UnlockConstraints [i].constraintType == UnlockConstraintType.ReachTime) {
					TimeConstraintObj timeConstraintObj = UnlockConstraints [i].constraintObj as TimeConstraintObj;
					if (timeConstraintObj == null || timeConstraintObj.UnlockTime <= DateTime.Now)
						return default(DateTime);
					constraintIndex = i;
					return timeConstraintObj.UnlockTime;
				}
			}
			return default(DateTime);
		}

		
	}
}
