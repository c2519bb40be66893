/*
 * Splits a packet into a write side, which is filled with typed values and then sent, and a read
 * side. Read methods take no position, so values come back in sequence and must be read in the
 * same types and order they were written.
 */
using UnityEngine;

namespace Client.Network.Game {
    /// <summary>
    /// Chosen per packet when it is created.
    /// </summary>
    public enum PacketDeliveryIntent {
        Reliable,
        Unreliable,
        UnreliableSequenced
    }
    
    public interface IIncomingPacket {
        int Sender { get; }
        int ReadInt();
        long ReadLong();
        float ReadFloat();
        double ReadDouble();
        string ReadString();
        Vector2 ReadVector2();
        Vector3 ReadVector3();
        Vector4 ReadVector4();
        Quaternion ReadQuaternion();
    }

    public interface IOutgoingPacket {
        PacketKind Kind { get; }
        void Send();
        void SendWithoutDispose();
        void WriteInt(int value);
        void WriteLong(long value);
        void WriteFloat(float value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteVector2(Vector2 value);
        void WriteVector3(Vector3 value);
        void WriteVector4(Vector4 value);
        void WriteQuaternion(Quaternion value);
    }
}
