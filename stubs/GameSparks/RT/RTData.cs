// Stand-in for the GameSparks real-time SDK (GameSparks.RT.RTData): a packet's fields by index (from 1), read with typed getters
// that answer null for a missing field or one of another kind; not GameSparks' code.
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.RT {
	public class RTData {
		readonly Dictionary<uint, object> fields = new Dictionary<uint, object>();

		// Whole numbers are kept as long, floating ones as double, vectors as RTVector.
		public RTData SetInt(uint index, int value) => Put(index, (long)value);

		public RTData SetLong(uint index, long value) => Put(index, value);

		public RTData SetFloat(uint index, float value) => Put(index, (double)value);

		public RTData SetVector2(uint index, Vector2 value) => Put(index, new RTVector { x = value.x, y = value.y });

		public RTData SetVector3(uint index, Vector3 value) => Put(index, new RTVector { x = value.x, y = value.y, z = value.z });

		public RTData SetString(uint index, string value) => Put(index, value);

		public int? GetInt(uint index) => Get(index) is long l ? (int)l : (int?)null;

		public long? GetLong(uint index) => Get(index) is long l ? l : (long?)null;

		public float? GetFloat(uint index) => Get(index) is double d ? (float)d : (float?)null;

		public double? GetDouble(uint index) => Get(index) is double d ? d : (double?)null;

		public string GetString(uint index) => Get(index) as string;

		public RTVector? GetRTVector(uint index) => Get(index) is RTVector v ? v : (RTVector?)null;

		public Vector2? GetVector2(uint index) {
			if (!(GetRTVector(index) is RTVector v) || v.x == null || v.y == null) return null;
			return new Vector2(v.x.Value, v.y.Value);
		}

		public Vector3? GetVector3(uint index) {
			if (!(GetRTVector(index) is RTVector v) || v.x == null || v.y == null || v.z == null) return null;
			return new Vector3(v.x.Value, v.y.Value, v.z.Value);
		}

		public Vector4? GetVector4(uint index) {
			if (!(GetRTVector(index) is RTVector v) || v.x == null || v.y == null || v.z == null || v.w == null) return null;
			return new Vector4(v.x.Value, v.y.Value, v.z.Value, v.w.Value);
		}

		RTData Put(uint index, object value) {
			fields[index] = value;
			return this;
		}

		object Get(uint index) => fields.TryGetValue(index, out object value) ? value : null;
	}
}
