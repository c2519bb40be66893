using Client.Network.Game;
using UnityEngine;

namespace Client.Protocol
{
	/// <summary>
	/// Packet layouts that several senders share. Positions travel relative to the map's offset;
	/// a hit's damage and buff flag share one int (damage above bit 0, piercing above bit 16).
	/// </summary>
	public static class PacketTemplates
	{
		public static void WriteWorldPosition(IOutgoingPacket packet, Vector3 worldPosition, Vector3 mapOffset)
		{
			packet.WriteVector3(worldPosition - mapOffset);
		}

		public static Vector3 ReadWorldPosition(IIncomingPacket packet, Vector3 mapOffset)
		{
			return packet.ReadVector3() + mapOffset;
		}

		public static void SendHitPacket(IGameNetwork gameNetwork, int shooterId, int victimId, int weaponId, int damage, bool buffApplied)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AvatarHit, PacketDeliveryIntent.Reliable, false);
			packet.WriteInt(HitInfo(damage, 0, buffApplied));
			packet.WriteInt(weaponId);
			packet.WriteInt(shooterId);
			packet.WriteInt(victimId);
			packet.Send();
		}

		/// <summary>
		/// The same layout as a RemoteBotHit packet, sent to the server for a bot's hit on a player.
		/// </summary>
		public static void SendBotHitPacket(IGameNetwork gameNetwork, int victimId, int shooterId, int damage, int piercing, int weaponId, bool buffApplied = false)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.BotHit, PacketDeliveryIntent.Reliable, false);
			packet.WriteInt(HitInfo(damage, piercing, buffApplied));
			packet.WriteInt(weaponId);
			packet.WriteInt(shooterId);
			packet.WriteInt(victimId);
			packet.Send();
		}

		public static void SendVehicleCollisionPacket(IGameNetwork gameNetwork, int vehicleId, float magnitude)
		{
			IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.VehicleCollision, PacketDeliveryIntent.Reliable, false);
			packet.WriteInt(vehicleId);
			packet.WriteFloat(magnitude);
			packet.Send();
		}

		private static int HitInfo(int damage, int piercing, bool buffApplied)
		{
			int info = piercing << 16;
			info |= damage << 1;
			if (buffApplied)
				info |= 1;
			return info;
		}
	}
}
