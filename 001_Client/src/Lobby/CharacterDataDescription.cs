/*
 * Static, writable lobby settings: energy cap, fast travel price, energy restore interval and two
 * resource good names.
 */
namespace Client.Lobby
{
	using System;

	public static class CharacterDataDescription
	{
		public static int maxEnergy = 100;
		public static int fastTravelCost = 15;
		public static TimeSpan energyUnitRestoreTime = TimeSpan.FromSeconds(60);
		public static string anomalyVGoodName = "AnomalyResource";
		public static string partVGoodName = "PartResource";
	}
}
