// Stand-in for the GameSparks SDK (GameSparks.Core.GSData): a JSON object with typed getters; not GameSparks' code.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core {
	// Values are kept as JSON gives them: objects as GSData, arrays as List<object>, numbers as double,
	// strings, booleans and null. A getter answers null when the key is missing or holds another kind.
	public class GSData {
		readonly IDictionary<string, object> data;

		public GSData() : this(new Dictionary<string, object>()) {
		}

		public GSData(IDictionary<string, object> data) {
			this.data = new Dictionary<string, object>();
			if (data != null) {
				foreach (var pair in data) this.data[pair.Key] = Normalize(pair.Value);
			}
		}

		public IDictionary<string, object> BaseData => data;

		public string JSON => ToJToken(this).ToString(Formatting.None);

		public bool ContainsKey(string name) => data.ContainsKey(name);

		public string GetString(string name) => Get(name) as string;

		public bool? GetBoolean(string name) => Get(name) is bool b ? b : (bool?)null;

		public double? GetDouble(string name) => Get(name) is double d ? d : (double?)null;

		public float? GetFloat(string name) => GetDouble(name) is double d ? (float)d : (float?)null;

		public int? GetInt(string name) => GetDouble(name) is double d ? (int)d : (int?)null;

		public long? GetLong(string name) => GetDouble(name) is double d ? (long)d : (long?)null;

		public long? GetNumber(string name) => GetLong(name);

		public GSData GetGSData(string name) => Get(name) as GSData;

		public List<GSData> GetGSDataList(string name) => GetList<GSData>(name, v => v as GSData);

		public List<string> GetStringList(string name) => GetList<string>(name, v => v as string);

		public List<int> GetIntList(string name) => GetList<int>(name, v => (int)(double)v);

		public List<long> GetLongList(string name) => GetList<long>(name, v => (long)(double)v);

		object Get(string name) => name != null && data.TryGetValue(name, out object value) ? value : null;

		List<T> GetList<T>(string name, Func<object, T> convert) {
			if (!(Get(name) is List<object> list)) return null;
			var result = new List<T>(list.Count);
			foreach (object item in list) result.Add(convert(item));
			return result;
		}

		internal void Set(string name, object value) => data[name] = Normalize(value);

		public override string ToString() => JSON;

		internal static GSData FromJson(string json) => (GSData)FromJToken(JObject.Parse(json));

		internal static object FromJToken(JToken token) {
			switch (token.Type) {
				case JTokenType.Object:
					var gs = new GSData();
					foreach (var property in ((JObject)token).Properties()) gs.data[property.Name] = FromJToken(property.Value);
					return gs;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token) list.Add(FromJToken(item));
					return list;
				case JTokenType.Integer:
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.String:
					return token.Value<string>();
				default:
					return null;
			}
		}

		internal static JToken ToJToken(object value) {
			switch (value) {
				case null: return JValue.CreateNull();
				case GSData gs:
					var obj = new JObject();
					foreach (var pair in gs.data) obj[pair.Key] = ToJToken(pair.Value);
					return obj;
				case List<object> list:
					var array = new JArray();
					foreach (object item in list) array.Add(ToJToken(item));
					return array;
				case double d when d == Math.Floor(d) && Math.Abs(d) < 9e15: return new JValue((long)d);
				default: return new JValue(value);
			}
		}

		// Values handed in by callers (request data, backend answers) are brought to the kinds above.
		static object Normalize(object value) {
			switch (value) {
				case null: return null;
				case GSData gs: return gs;
				case string s: return s;
				case bool b: return b;
				case JToken token: return FromJToken(token);
				case IDictionary<string, object> dict: return new GSData(dict);
				case System.Collections.IEnumerable items:
					var list = new List<object>();
					foreach (object item in items) list.Add(Normalize(item));
					return list;
				case IConvertible number: return number.ToDouble(null);
				default: return value.ToString();
			}
		}
	}
}
