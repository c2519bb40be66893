// Stand-in for the Unity engine (UnityEngine.JsonUtility): Unity's JSON rules (public and [SerializeField] fields, no properties, [Serializable] nesting, enums as numbers) on Newtonsoft.Json; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	public static class JsonUtility {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new UnityContractResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			FloatParseHandling = FloatParseHandling.Double
		};

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type) {
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			JToken token = Parse(json);
			if (!(token is JObject)) throw new ArgumentException("JSON must represent an object type.");
			try {
				return token.ToObject(type, JsonSerializer.Create(settings));
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// The class a JSON "m_Script" names (full or short name), of the given base type.
		internal static Type FindType(string name, Type baseType) {
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) {
					if (t != null && (t.FullName == name || t.Name == name) && baseType.IsAssignableFrom(t)) return t;
				}
			}
			return null;
		}

		// While above zero (Resources filling a blank from its JSON), a data asset or a named blank art asset written in place in the JSON is made, as the prefab would hold it.
		internal static int readingAsset;

		// Meanwhile, the object whose component is being filled: a reference to one of its children or components is written by its path, {"m_Path": "Content/Scrollbar"}.
		internal static GameObject readingHost;

		public static void FromJsonOverwrite(string json, object objectToOverwrite) {
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (string.IsNullOrEmpty(json)) return;
			JToken token = Parse(json);
			if (!(token is JObject)) throw new ArgumentException("JSON must represent an object type.");
			try {
				using (JsonReader reader = token.CreateReader()) JsonSerializer.Create(settings).Populate(reader, objectToOverwrite);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null) return "";
			StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text)) {
				writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
				writer.Indentation = 4;
				JsonSerializer.Create(settings).Serialize(writer, obj);
			}
			return text.ToString();
		}

		static JToken Parse(string json) {
			try {
				return JToken.Parse(json);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// Members: Unity's serialized fields; for the engine's own Object types (stand-ins) also their public read-write properties.
		sealed class UnityContractResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				List<MemberInfo> members = new List<MemberInfo>();
				foreach (FieldInfo f in SerializedFields.Of(objectType)) members.Add(f);
				if (typeof(Object).IsAssignableFrom(objectType) && SerializedFields.IsEngineType(objectType)) {
					foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
						if (p.GetIndexParameters().Length == 0 && p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.Name != "hideFlags") members.Add(p);
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				Type type = property.PropertyType;
				if (typeof(Object).IsAssignableFrom(type)) {
					property.Converter = ObjectReferenceConverter.Instance;
					property.ObjectCreationHandling = ObjectCreationHandling.Reuse;
				} else if (ElementType(type) is Type element && typeof(Object).IsAssignableFrom(element)) {
					property.ItemConverter = ObjectReferenceConverter.Instance;
				}
				return property;
			}

			protected override JsonContract CreateContract(Type objectType) {
				// Transform and other enumerable engine objects are objects, not arrays.
				if (typeof(Object).IsAssignableFrom(objectType)) return CreateObjectContract(objectType);
				return base.CreateContract(objectType);
			}

			static Type ElementType(Type type) {
				if (type.IsArray) return type.GetElementType();
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
				return null;
			}
		}

		// An object reference is written as {"instanceID": n}; read into the object already there (a placeholder), never created from JSON.
		sealed class ObjectReferenceConverter : JsonConverter {
			internal static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

			public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				writer.WriteStartObject();
				writer.WritePropertyName("instanceID");
				writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
				if (reader.TokenType == JsonToken.StartObject && readingHost != null && (objectType == typeof(GameObject) || typeof(Component).IsAssignableFrom(objectType))) {
					JObject json = JObject.Load(reader);
					if (json["m_Path"] != null) {
						Transform t = readingHost.transform.Find((string)json["m_Path"]);
						return t == null ? existingValue : objectType == typeof(GameObject) ? t.gameObject : (object)t.GetComponent(objectType);
					}
					if (existingValue is Object found && found) {
						using (JsonReader fields = json.CreateReader()) serializer.Populate(fields, existingValue);
					}
					return existingValue;
				}
				if (reader.TokenType == JsonToken.StartObject && existingValue is Object o && o) {
					serializer.Populate(reader, existingValue);
					return existingValue;
				}
				if (reader.TokenType == JsonToken.StartObject && readingAsset > 0 && typeof(ScriptableObject).IsAssignableFrom(objectType)) return ReadDataAsset(JObject.Load(reader), objectType, serializer);
				if (reader.TokenType == JsonToken.StartObject && readingAsset > 0 && IsArtAsset(objectType)) return ReadArtAsset(JObject.Load(reader), objectType, serializer);
				reader.Skip();
				return existingValue;
			}

			// Art the prefab links (a sprite, a texture, a clip): a blank of that name, written {"m_Name": "GoldStars", fields...}, as the game may tell assets by name.
			static bool IsArtAsset(Type type) => !typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(Object);

			static object ReadArtAsset(JObject json, Type objectType, JsonSerializer serializer) {
				Object asset = Placeholders.BlankAsset(objectType, (string)json["m_Name"] ?? objectType.Name);
				json.Remove("m_Name");
				if (asset is AnimationClip clip) clip.endValues = json["m_EndValues"] as JArray;
				json.Remove("m_EndValues");
				if (asset != null) {
					using (JsonReader fields = json.CreateReader()) serializer.Populate(fields, asset);
				}
				return asset;
			}

			// A data asset the prefab holds, written in place: {"m_Script": "SkinItemData", "m_Name": "...", fields...}; m_Script names the class when it is a subclass of the field's type.
			static object ReadDataAsset(JObject json, Type objectType, JsonSerializer serializer) {
				Type type = objectType;
				string script = (string)json["m_Script"];
				if (script != null) type = FindType(script, objectType);
				if (type == null || type.IsAbstract) return null;
				ScriptableObject so = Placeholders.BlankScriptableObject(type, (string)json["m_Name"] ?? type.Name);
				json.Remove("m_Script");
				json.Remove("m_Name");
				using (JsonReader fields = json.CreateReader()) serializer.Populate(fields, so);
				Placeholders.Refill(so);
				ScriptableObject.Wake(so);
				return so;
			}

		}
	}
}
