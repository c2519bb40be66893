// Stand-in for the game's real-time server's packet decoding: reads the envelope OutgoingBufferPacket writes (protobuf-style:
// a varint size, then field 1 the kind as a zigzag varint, field 4 target peers, field 14 the body) and the body's varint and
// 32-bit fields by field number. The game's BitPacker writes protobuf varints and zigzag,
// floats as 4 little-endian IEEE bytes, vectors as a nested field 2 of those floats; strings are skipped; not the game's server code.
using System;
using System.Collections.Generic;

namespace GameSparks.Backend {
	static class ClientPacketReader {
		// The body's fields by number: varint fields as their zigzag-decoded long, 32-bit fields as float, vectors as float[].
		// Null if it can't be read.
		internal static Dictionary<uint, object> ReadBody(byte[] buffer, int length) {
			try {
				int pos = 0;
				ReadVarint(buffer, length, ref pos);
				while (pos < length) {
					ulong tag = ReadVarint(buffer, length, ref pos);
					if (tag == (14 << 3 | 2)) {
						int size = (int)ReadVarint(buffer, length, ref pos);
						return ReadFields(buffer, pos, Math.Min(length, pos + size));
					}
					Skip(buffer, length, ref pos, (int)(tag & 7));
				}
			} catch (IndexOutOfRangeException) {
			}
			return null;
		}

		static Dictionary<uint, object> ReadFields(byte[] buffer, int pos, int end) {
			var fields = new Dictionary<uint, object>();
			while (pos < end) {
				ulong tag = ReadVarint(buffer, end, ref pos);
				uint field = (uint)(tag >> 3);
				switch ((int)(tag & 7)) {
					case 0:
						ulong raw = ReadVarint(buffer, end, ref pos);
						fields[field] = (long)(raw >> 1) ^ -(long)(raw & 1);
						break;
					case 5:
						if (pos + 4 > end) throw new IndexOutOfRangeException();
						fields[field] = BitConverter.ToSingle(buffer, pos);
						pos += 4;
						break;
					case 2 when pos + 1 < end && buffer[pos + 1] == (2 << 3 | 2):
						int size = (int)ReadVarint(buffer, end, ref pos);
						int vectorEnd = pos + size;
						pos++;
						var vector = new float[ReadVarint(buffer, end, ref pos) / 4];
						for (int i = 0; i < vector.Length; i++, pos += 4) vector[i] = BitConverter.ToSingle(buffer, pos);
						fields[field] = vector;
						pos = vectorEnd;
						break;
					default:
						Skip(buffer, end, ref pos, (int)(tag & 7));
						break;
				}
			}
			return fields;
		}

		static void Skip(byte[] buffer, int end, ref int pos, int wireType) {
			switch (wireType) {
				case 0: ReadVarint(buffer, end, ref pos); break;
				case 1: pos += 8; break;
				case 2: pos += (int)ReadVarint(buffer, end, ref pos); break;
				case 5: pos += 4; break;
				default: throw new IndexOutOfRangeException();
			}
		}

		static ulong ReadVarint(byte[] buffer, int end, ref int pos) {
			ulong value = 0;
			for (int shift = 0; shift < 64; shift += 7) {
				if (pos >= end) throw new IndexOutOfRangeException();
				byte b = buffer[pos++];
				value |= (ulong)(b & 0x7F) << shift;
				if ((b & 0x80) == 0) return value;
			}
			throw new IndexOutOfRangeException();
		}
	}
}
