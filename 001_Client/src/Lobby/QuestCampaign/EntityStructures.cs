using System;

namespace Client.Lobby.QuestCampaign
{
	/// <summary>
	/// Integer values index the buckets in EntityCollection, so order matters.
	/// </summary>
	public enum EntityType{
		Campaign,
		Chapter,
		Quest
	}

	public enum EntityStatus{
		Started,
		Finished
	}

	public abstract class Entity{
		public string Id{ get; set; }
		public EntityType Type{ get; set; }
	}
}
