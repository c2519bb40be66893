/*
 * Current craft state; a non-empty Result marks a craft as in progress.
 */
using System;

namespace Client.Lobby.CraftSystem
{
	public class PlayerCraftData
	{
		public DateTime FinishTime{ get; set; }
		public string Result{ get; set; }
		public int Version { get; set;}

		public bool IsCraftInProgress
		{
			get
			{
				return !string.IsNullOrEmpty(Result);
			}
		}
	}
}
