/*
 * Payload of a ReachTime unlock constraint: the moment the entity unlocks.
 */
using System;

namespace Client.Lobby.QuestCampaign
{
	public class TimeConstraintObj
	{		
		public DateTime UnlockTime{ get; set; }
	}
}
