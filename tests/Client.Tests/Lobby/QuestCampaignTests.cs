/*
 * Tests the quest campaign entities without a booted game: the collection that keeps config or
 * condition entities by id and type, the ids of conditions, and the unlock rules. Configs describe
 * campaigns, chapters and quests with their unlock constraints. Conditions hold a status for one
 * of them, under an id made by CreateId from type, config id, campaign and chapter. GetIsLocked on
 * a config checks each constraint against the conditions and configs it is given, reporting the
 * blocking entity, the constraint index and any unlock time.
 */
using System;
using Client.Lobby.QuestCampaign;
using Xunit;

namespace Client.Tests.Lobby {
	public class QuestCampaignTests {
		static ConfigEntity Config(EntityType type, string id, params UnlockConstraint[] constraints) {
			return new ConfigEntity { Type = type, Id = id, UnlockConstraints = constraints };
		}

		static ConditionEntity Condition(EntityType type, string configId, string campaign, string chapter, EntityStatus status) {
			return new ConditionEntity {
				Type = type, ConfigId = configId, ParentCampaignId = campaign, ParentChapterId = chapter, Status = status,
				Id = ConditionEntity.CreateId(type, configId, campaign, chapter)
			};
		}

		[Fact]
		public void CollectionKeepsEntitiesPerTypeAndReplacesById() {
			var collection = new EntityCollection<ConfigEntity>(new[] { Config(EntityType.Campaign, "c1"), Config(EntityType.Quest, "q1") });
			int version = collection.Version;
			var replacement = Config(EntityType.Quest, "q1");
			// Adding an entity with an existing id replaces it: the count stays 2 and the quest
			// list holds only the replacement.
			collection.AddEntity(replacement);

			Assert.Equal(2f, collection.Count);
			Assert.Same(replacement, collection.GetEntity("q1"));
			Assert.Single(collection.GetEntities(EntityType.Quest));
			Assert.Empty(collection.GetEntities(EntityType.Chapter));
			// A null id gives null, and the replacement raised Version.
			Assert.Null(collection.GetEntity(null));
			Assert.True(collection.Version > version);
		}

		[Fact]
		public void ConditionIdsAreScopedByEntityType() {
			// Campaign ids ignore the campaign and chapter, chapter ids ignore the chapter, and
			// quest ids keep the chapter, so the same quest in two chapters has two conditions.
			Assert.Equal(ConditionEntity.CreateId(EntityType.Campaign, "x", null, null), ConditionEntity.CreateId(EntityType.Campaign, "x", "camp", "chap"));
			Assert.Equal(ConditionEntity.CreateId(EntityType.Chapter, "x", "camp", null), ConditionEntity.CreateId(EntityType.Chapter, "x", "camp", "chap"));
			Assert.NotEqual(ConditionEntity.CreateId(EntityType.Quest, "x", "camp", "a"), ConditionEntity.CreateId(EntityType.Quest, "x", "camp", "b"));
		}

		[Fact]
		public void ChapterUnlocksWhenTheEntityItWaitsForIsFinished() {
			var first = Config(EntityType.Chapter, "ch1");
			var second = Config(EntityType.Chapter, "ch2", new UnlockConstraint {
				constraintType = UnlockConstraintType.FinishEntity, constraintObj = new EntityConstraintObj { EntityId = "ch1" }
			});
			var config = new EntityCollection<ConfigEntity>(new[] { first, second });
			var conditions = new EntityCollection<ConditionEntity>();
			int index; ConfigEntity blocking; DateTime unlockTime;

			// With no condition for ch1 at all, ch2 is locked; blocking names ch1's config, and
			// index gives the constraint at 0.
			Assert.True(second.GetIsLocked("camp", null, conditions, config, out index, out blocking, out unlockTime));
			Assert.Same(first, blocking);
			Assert.Equal(0, index);

			conditions.AddEntity(Condition(EntityType.Chapter, "ch1", "camp", null, EntityStatus.InProgress));
			// An in-progress ch1 still locks. The finished condition below has the same id and
			// replaces it.
			Assert.True(second.GetIsLocked("camp", null, conditions, config, out index, out blocking, out unlockTime));

			conditions.AddEntity(Condition(EntityType.Chapter, "ch1", "camp", null, EntityStatus.Finished));
			Assert.False(second.GetIsLocked("camp", null, conditions, config, out index, out blocking, out unlockTime));
			Assert.Null(blocking);
			// Once unlocked, blocking is null and index is -1.
			Assert.Equal(-1, index);
		}

		[Fact]
		public void TimeConstraintLocksUntilItsTimeAndMissingTargetsLock() {
			var later = DateTime.Now.AddHours(1);
			var timed = Config(EntityType.Quest, "q", new UnlockConstraint {
				constraintType = UnlockConstraintType.ReachTime, constraintObj = new TimeConstraintObj { UnlockTime = later }
			});
			var config = new EntityCollection<ConfigEntity>(new[] { timed });
			int index; ConfigEntity blocking; DateTime unlockTime;
			// A null campaign, chapter and condition collection are accepted here for a time
			// constraint; the lock reports the time it ends.
			Assert.True(timed.GetIsLocked(null, null, null, config, out index, out blocking, out unlockTime));
			Assert.Equal(later, unlockTime);

			((TimeConstraintObj)timed.UnlockConstraints[0].constraintObj).UnlockTime = DateTime.Now.AddHours(-1);
			Assert.False(timed.GetIsLocked(null, null, null, config, out index, out blocking, out unlockTime));
			Assert.Equal(default(DateTime), unlockTime);

			var orphan = Config(EntityType.Quest, "o", new UnlockConstraint {
				constraintType = UnlockConstraintType.FinishEntity, constraintObj = new EntityConstraintObj { EntityId = "absent" }
			});
			// A FinishEntity constraint naming a config absent from the collection keeps the
			// entity locked.
			Assert.True(orphan.GetIsLocked(null, null, null, config, out index, out blocking, out unlockTime));

			var condition = Condition(EntityType.Quest, "unknown", null, null, EntityStatus.InProgress);
			// A condition whose config is not found, or that is given no config collection at all,
			// counts as unlocked.
			Assert.True(condition.GetIsUnlocked(config, null, out index, out blocking, out unlockTime));
			Assert.True(condition.GetIsUnlocked(null, null, out index, out blocking, out unlockTime));
		}
	}
}
