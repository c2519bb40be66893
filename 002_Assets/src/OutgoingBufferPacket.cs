using Client.Network.Game;
using GameSparks.RT;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Pooled real-time packet: fields are written in protobuf-style tag/value form into buffer, then
/// wrapped with kind and targets into dataBuffer when sent.
/// </summary>
public class OutgoingBufferPacket : IOutgoingPacket
{
    private PacketKind kind;
    private GameSparksRT.DeliveryIntent deliveryIntent;
    private GameSparksRTUnity rt;
    private GameSparksInitializer gs;

    private BitPacker packer;
    private BitPacker vectorPacker;
    private BitPacker dataPacker;

    private byte[] buffer = new byte[2048];
    private byte[] vectorBuffer = new byte[128];
    private byte[] dataBuffer = new byte[2048];
    
    private bool bufferReady = false;

    /// <summary>
    /// Field numbers start at 1; each Write call takes the next number, so write order defines the
    /// field layout.
    /// </summary>
    private uint index = 1;

    private bool sendAll;
    private  int[] targetPeers;

    public OutgoingBufferPacket(GameSparksInitializer gs)
    {
        this.gs = gs;
        packer = new BitPacker(buffer);
        dataPacker = new BitPacker(dataBuffer);
        vectorPacker = new BitPacker(vectorBuffer);
    }

    public PacketKind Kind
    {
        get { return kind; }
    }

    /// <summary>
    /// Configures parameters of this packet.
    /// </summary>
    public void Configure(PacketKind kind, GameSparksRT.DeliveryIntent deliveryIntent, GameSparksRTUnity rt, bool sendAll, int[] targetPeers)
    {
        this.rt = rt;
        // Reset per use so a reused pooled packet starts again at field 1 with an empty body and
        // rebuilds its envelope.
        index = 1;
        this.kind = kind;
        this.deliveryIntent = deliveryIntent;
        this.sendAll = sendAll;
        this.targetPeers = targetPeers;
        bufferReady = false;
        packer.Reset(buffer);
    }

    /// <summary>
    /// Sends this packet to network, but doesnt dispose it. Should only be used with packets configured with sendAll == true.
    /// </summary>
    public void SendWithoutDispose()
    {
        // Packet is not returned to the pool, so it can be sent again; the envelope built on the
        // first send is reused.
        SendData();
        if (gs.enableDeepNetworkProfiling)
        {
            int packetsSentInLastSecond;
            if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out packetsSentInLastSecond))
                packetsSentInLastSecond = 0;
            gs.packetSentInLastSecondInternal[kind] = packetsSentInLastSecond + 1;
        }
    }

    /// <summary>
    /// Sends this packet to network and puts it back to pool of packets.
    /// </summary>
    public void Send()
    {
        SendData();
        if (gs.enableDeepNetworkProfiling)
        {
            int packetsSentInLastSecond;
            if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out packetsSentInLastSecond))
                packetsSentInLastSecond = 0;
            gs.packetSentInLastSecondInternal[kind] = packetsSentInLastSecond + 1;
        }
        // After this the packet belongs to the pool and must not be written to or sent again.
        gs.packetQueue.Enqueue(this);
    }

    private void SendData()
    {
        PrepareBuffer();
        gs.bytesSent += rt.SendRTData((int) kind, deliveryIntent, dataBuffer, dataPacker.Length);
    }

    private void PrepareBuffer()
    {
        // Envelope is built once per configuration; later writes after a send do not reach the
        // wire.
        if (bufferReady)
            return;
        
        // Size is measured with a dry run on dataPacker, which is then reset and written for real,
        // so both passes must stay identical.
        var totalSize = (uint) GetTotalSize();

        dataPacker.Reset(dataBuffer);

        dataPacker.PackUInt32(totalSize);
        dataPacker.PackByte(8); // first field (1 << 3) | 0
        dataPacker.PackZInt32((int) kind);

        if (!sendAll)
        {
            if (targetPeers == null)
            {
                // Without sendAll and without peers, a single target of 0 is written.
                dataPacker.PackByte(32); // 4 << 3
                dataPacker.PackUInt64(0);
            }
            else
            {
                foreach (var peer in targetPeers)
                {
                    dataPacker.PackByte(32); // 4 << 3
                    dataPacker.PackUInt64((ulong) peer);
                }
            }
        }
        // Tag 114 = (14 << 3) | 2: field 14, length-delimited, holding the written body.
        dataPacker.PackByte(114); //(14 << 3) | 2
        dataPacker.PackUInt32((uint) packer.Length); //size
        dataPacker.PackBlock(buffer, 0, packer.Length);
        bufferReady = true;
    }

    private int GetTotalSize()
    {
        dataPacker.Reset(dataBuffer);
        
        dataPacker.PackByte(8); // first field (1 << 3) | 0
        dataPacker.PackZInt32((int) kind);

        if (!sendAll)
        {
            if (targetPeers == null)
            {
                dataPacker.PackByte(32); // 4 << 3
                dataPacker.PackUInt64(0);
            }
            else
            {
                foreach (var peer in targetPeers)
                {
                    dataPacker.PackByte(32); // 4 << 3
                    dataPacker.PackUInt64((ulong) peer);
                }
            }
        }
        dataPacker.PackByte(114); //(14 << 3) | 2
        dataPacker.PackUInt32((uint) packer.Length); //size

        // Header bytes (without the size prefix) plus body bytes; e.g. 10 header bytes and 30 body
        // bytes give 40.
        return dataPacker.Length + packer.Length;
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteInt(int value)
    {
        // Tag is field number shifted by 3 with wire type 0 (varint); ints are zigzag-encoded as
        // 64-bit.
        packer.PackUInt32(index++ << 3);
        packer.PackZInt64(value);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteLong(long value)
    {
        packer.PackUInt32(index++ << 3);
        packer.PackZInt64(value);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteFloat(float value)
    {
        // Wire type 5 is a 32-bit fixed value.
        packer.PackUInt32(index++ << 3 | 5);
        packer.PackSingle(value);
    }

    public void WriteDouble(double value)
    {
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteString(string value)
    {
        packer.PackUInt32(index++ << 3 | 2);
        // Byte 10 = (1 << 3) | 2 written ahead of the string; PackString limit is 512.
        packer.PackByte(10);
        packer.PackString(value, 512);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteVector2(Vector2 value)
    {
        // Vector is a nested length-delimited message: field 2 holding the raw floats, 8 bytes for
        // two floats.
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18); // (2 << 3) | 2
        vectorPacker.PackUInt32(8); // size without (18)
        vectorPacker.PackVector2(value);
        packer.PackUInt32((uint) vectorPacker.Length); // size
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteVector3(Vector3 value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18); // (2 << 3) | 2
        vectorPacker.PackUInt32(12); // size without (18)
        vectorPacker.PackVector3(value);
        packer.PackUInt32((uint)vectorPacker.Length); // size
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteVector4(Vector4 value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18); // (2 << 3) | 2
        vectorPacker.PackUInt32(16); // size without (18)
        // Four floats = 16 bytes: xyz from PackVector3 then w.
        vectorPacker.PackVector3(value);
        vectorPacker.PackSingle(value.w);
        packer.PackUInt32((uint)vectorPacker.Length); // size
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    /// <summary>
    /// Write value to the outgoing buffer of packet, should be called after packet is configured.
    /// </summary>
    /// <param name="value">value to write.</param>
    public void WriteQuaternion(Quaternion value)
    {
        packer.PackUInt32((index++ << 3)|2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18); // (2 << 3) | 2
        vectorPacker.PackUInt32(16); // size without (18)
        vectorPacker.PackQuaternion(value);
        packer.PackUInt32((uint)vectorPacker.Length); // size
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }
}
