using System;
using System.Text;
using UnityEngine;

namespace Client.Network.Game {
    /// <summary>
    /// Writes real-time packet data into a byte buffer in protobuf wire form: varints for unsigned
    /// values, zigzag varints for signed ones, and floats as 4 little-endian IEEE bytes. Vectors
    /// and quaternions are their floats one after another, with no field tags.
    /// </summary>
    public class BitPacker {
        private byte[] buffer;
        private int position;

        public BitPacker(byte[] buffer) {
            Reset(buffer);
        }

        /// <summary>
        /// Bytes written since the last Reset.
        /// </summary>
        public int Length {
            get { return position; }
        }

        public void Reset(byte[] buffer) {
            this.buffer = buffer;
            position = 0;
        }

        public void PackByte(byte value) {
            buffer[position++] = value;
        }

        public void PackUInt32(uint value) {
            PackUInt64(value);
        }

        public void PackUInt64(ulong value) {
            while (value >= 0x80) {
                buffer[position++] = (byte)(value | 0x80);
                value >>= 7;
            }
            buffer[position++] = (byte)value;
        }

        public void PackZInt32(int value) {
            PackUInt32((uint)((value << 1) ^ (value >> 31)));
        }

        public void PackZInt64(long value) {
            PackUInt64((ulong)((value << 1) ^ (value >> 63)));
        }

        public void PackSingle(float value) {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            PackBlock(bytes, 0, 4);
        }

        public void PackVector2(Vector2 value) {
            PackSingle(value.x);
            PackSingle(value.y);
        }

        public void PackVector3(Vector3 value) {
            PackSingle(value.x);
            PackSingle(value.y);
            PackSingle(value.z);
        }

        public void PackQuaternion(Quaternion value) {
            PackSingle(value.x);
            PackSingle(value.y);
            PackSingle(value.z);
            PackSingle(value.w);
        }

        /// <summary>
        /// The UTF-8 bytes with a varint length in front; a longer string is cut to maxLength bytes.
        /// </summary>
        public void PackString(string value, int maxLength) {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            int length = Math.Min(bytes.Length, maxLength);
            PackUInt32((uint)length);
            PackBlock(bytes, 0, length);
        }

        public void PackBlock(byte[] source, int offset, int length) {
            Buffer.BlockCopy(source, offset, buffer, position, length);
            position += length;
        }
    }
}
