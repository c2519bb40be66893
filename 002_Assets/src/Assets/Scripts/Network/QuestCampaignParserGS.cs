/*
 * Turns GameSparks script data into the lobby's quest-campaign models. GetConfig builds the
 * ConfigEntity collection and GetConditions builds the player's ConditionEntity collection; each
 * returns null when its list key is absent. The helpers give every field a fallback so a missing
 * value does not throw. ParseEnum falls back to a given default, ToLocalTime to default(DateTime),
 * and missing lists to empty arrays. Unlock constraints are the exception and stay null.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.Lobby.QuestCampaign;
using GameSparks.Core;
using UnityEngine;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Reads the quest-campaign configuration and the player's campaign conditions. Times are
    /// milliseconds since the Unix epoch, enum values come as their names, and a reward comes as
    /// RewardInfo JSON.
    /// </summary>
    static class QuestCampaignParserGS
    {
        private const string configKey = "questCampaignConfig";
        private const string conditionsKey = "questCampaignConditions";

        /// <summary>
        /// A reply without the list gives null, so callers keep treating the config as not
        /// received.
        /// </summary>
        public static EntityCollection<ConfigEntity> GetConfig(GSData scriptData)
        {
            List<GSData> list = scriptData.GetGSDataList(configKey);
            if (list == null)
                return null;

            ConfigEntity[] entities = new ConfigEntity[list.Count];
            for (int i = 0; i < entities.Length; i++)
            {
                GSData data = list[i];
                string rewardJson = data.GetString("rewardInfo");
                // Missing fields get neutral values: timeLimit 0 gives a zero span (3600000 would
                // give one hour), missing child entities give an empty array, sortOrder gives 0,
                // and a missing or empty rewardInfo string gives a null RewardInfo.
                entities[i] = new ConfigEntity
                {
                    Id = data.GetString("id"),
                    Type = ParseEnum(data.GetString("type"), EntityType.Undefined),
                    TimeLimit = TimeSpan.FromMilliseconds(data.GetLong("timeLimit") ?? 0),
                    UnlockTime = ToLocalTime(data.GetLong("unlockTime")),
                    ChildEntities = (data.GetStringList("childEntities") ?? new List<string>()).ToArray(),
                    RewardInfo = string.IsNullOrEmpty(rewardJson) ? null : JsonUtility.FromJson<RewardInfo>(rewardJson),
                    EventConditions = ParseEventConditions(data.GetGSDataList("eventConditions")),
                    SortOrder = data.GetInt("sortOrder") ?? 0,
                    UnlockConstraints = ParseUnlockConstraints(data.GetGSDataList("unlockConstraints"))
                };
            }
            return new EntityCollection<ConfigEntity>(entities);
        }

        /// <summary>
        /// Each condition's Id is made from its config id and parents, the way the menu looks it
        /// up.
        /// </summary>
        public static ConditionEntityCollection GetConditions(GSData scriptData)
        {
            List<GSData> list = scriptData.GetGSDataList(conditionsKey);
            if (list == null)
                return null;

            ConditionEntityCollection conditions = new ConditionEntityCollection();
            foreach (GSData data in list)
            {
                ConditionEntity condition = new ConditionEntity
                {
                    ConfigId = data.GetString("configId"),
                    Type = ParseEnum(data.GetString("type"), EntityType.Undefined),
                    ParentCampaignId = data.GetString("parentCampaignId"),
                    ParentChapterId = data.GetString("parentChapterId"),
                    Status = ParseEnum(data.GetString("status"), EntityStatus.NotStarted),
                    EndTime = ToLocalTime(data.GetLong("endTime")),
                    StartEventConditions = ParseEventConditions(data.GetGSDataList("startEventConditions"))
                };
                // The Id is built only after every field is set, because CreateId reads the type,
                // config id and both parent ids.
                condition.Id = ConditionEntity.CreateId(condition.Type, condition.ConfigId, condition.ParentCampaignId, condition.ParentChapterId);
                conditions.AddEntity(condition);
            }
            return conditions;
        }

        private static UnlockConstraint[] ParseUnlockConstraints(List<GSData> list)
        {
            // A missing list gives null here, not an empty array as in ParseEventConditions.
            if (list == null)
                return null;

            UnlockConstraint[] constraints = new UnlockConstraint[list.Count];
            for (int i = 0; i < constraints.Length; i++)
            {
                GSData data = list[i];
                // A missing or unknown type is treated as FinishEntity, so the constraint reads
                // the entity and parent ids.
                UnlockConstraintType type = ParseEnum(data.GetString("type"), UnlockConstraintType.FinishEntity);
                // The array's elements start at their default value and are filled in field by
                // field.
                constraints[i].constraintType = type;
                if (type == UnlockConstraintType.ReachTime)
                {
                    constraints[i].constraintObj = new TimeConstraintObj { UnlockTime = ToLocalTime(data.GetLong("unlockTime")) };
                }
                else
                {
                    constraints[i].constraintObj = new EntityConstraintObj
                    {
                        EntityId = data.GetString("entityId"),
                        ParentCampaignId = data.GetString("parentCampaignId"),
                        ParentChapterId = data.GetString("parentChapterId")
                    };
                }
            }
            return constraints;
        }

        private static EventCondition[] ParseEventConditions(List<GSData> list)
        {
            if (list == null)
                return new EventCondition[0];

            EventCondition[] conditions = new EventCondition[list.Count];
            for (int i = 0; i < conditions.Length; i++)
            {
                conditions[i].eventName = list[i].GetString("eventName");
                // A missing amount counts as 0.
                conditions[i].amount = list[i].GetInt("amount") ?? 0;
            }
            return conditions;
        }

        /// <summary>
        /// The menu compares these times with DateTime.Now, so they are turned into local time; a
        /// missing time gives the default DateTime.
        /// </summary>
        private static DateTime ToLocalTime(long? milliseconds)
        {
            if (milliseconds == null)
                return default(DateTime);
            // For example, 86400000 ms gives 2 January 1970 00:00 UTC, which is then shifted into
            // the machine's time zone with Kind set to Local.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds.Value).ToLocalTime();
        }

        private static T ParseEnum<T>(string name, T defaultValue) where T : struct
        {
            T value;
            // A null name skips parsing. Enum.TryParse matches names case-sensitively here and
            // also accepts numeric strings, so "2" gives the value 2 even when no member has that
            // value.
            return name != null && Enum.TryParse(name, out value) ? value : defaultValue;
        }
    }
}
