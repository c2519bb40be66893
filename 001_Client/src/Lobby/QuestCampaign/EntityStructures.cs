/*
 * Base for config and condition entities: an id plus the entity type.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
	public abstract class Entity{
		public string Id{ get; set; }
		public EntityType Type{ get; set; }
	}
}
