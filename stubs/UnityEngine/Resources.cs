// Stand-in for Unity's Resources, JsonUtility, RemoteSettings and WWW.
// Resources reads the game's asset folder (src/Resources, copied beside the program): each asset is a
// JSON file in JsonUtility's form whose "$type" names its concrete type; a field that refers to another
// asset names it by path, and art (Material, Texture, Sprite, AudioClip...) loads as a blank placeholder.
// A GameObject asset (a prefab) lists "components" and "children"; in a prefab, a component's field
// that refers to a part of the same prefab names it by its path from the prefab's root ("Anchor/Coin").
// JsonUtility follows Unity's rules (public and [SerializeField] fields of [Serializable] types, lists and
// arrays, enums as numbers; no properties, dictionaries, DateTime or TimeSpan) and hands on to Newtonsoft.Json.
// RemoteSettings stands in for the remote config server: its keys come from a JSON file the host may name.
// WWW reads a local file (a file:// URL or a path) at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>The asset folder: Resources beside the program.</summary>
		static string RootFolder { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			var asset = LoadAsset(Normalize(path));
			// As in Unity, asking a prefab for one of its components gives the root's component.
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type type)
		{
			path = Normalize(path);
			var found = new List<Object>();
			if (File.Exists(FileOf(path))) found.Add(LoadAsset(path));
			var dir = Path.Combine(RootFolder, path);
			if (Directory.Exists(dir))
				foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
					found.Add(LoadAsset(Normalize(Path.Combine(path, Path.GetFileNameWithoutExtension(file)))));
			return found.Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
		}

		internal static void UnloadAll() { cache.Clear(); }

		static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }
		static string FileOf(string path) { return Path.Combine(RootFolder, path + ".json"); }

		static Object LoadAsset(string path)
		{
			if (cache.TryGetValue(path, out var cached) && cached) return cached;
			var file = FileOf(path);
			if (!File.Exists(file)) return null;
			var json = JObject.Parse(File.ReadAllText(file));
			var type = FindType((string)json["$type"]);
			if (type == null) { Debug.LogError("Resources: unknown type in " + file); return null; }
			json.Remove("$type");
			Object asset;
			if (type == typeof(GameObject))
			{
				var previous = Engine.CreatingAsset;
				Engine.CreatingAsset = true;
				var built = new List<Component>();
				var fields = new List<KeyValuePair<Component, JObject>>();
				var outer = PrefabRoot;
				try
				{
					asset = BuildPrefab(json, null, built, fields);
					PrefabRoot = ((GameObject)asset).transform;
					foreach (var f in fields) JsonUtility.Populate(f.Value, f.Key);
					SceneManagement.References.Fill(built);
				}
				finally { Engine.CreatingAsset = previous; PrefabRoot = outer; }
				cache[path] = asset;
				return asset;
			}
			asset = (Object)Activator.CreateInstance(type, true);
			asset.name = path.Substring(path.LastIndexOf('/') + 1);
			cache[path] = asset;
			JsonUtility.Populate(json, asset);
			if (asset is ScriptableObject so) so.Register();
			return asset;
		}

		/// <summary>The prefab whose components are being filled: their fields may name its parts.</summary>
		internal static Transform PrefabRoot;

		static GameObject BuildPrefab(JObject json, Transform parent, List<Component> built, List<KeyValuePair<Component, JObject>> fields)
		{
			var go = new GameObject((string)json["name"] ?? "Prefab", (bool?)json["active"] ?? true, typeof(RectTransform));
			if (parent != null) go.transform.SetParentInternal(parent);
			if (json["localPosition"] is JObject lp) go.transform.localPosition = lp.ToObject<Vector3>();
			if (json["localScale"] is JObject ls) go.transform.localScale = ls.ToObject<Vector3>();
			if (json["tag"] != null) go.tag = (string)json["tag"];
			foreach (JObject c in json["components"] ?? new JArray())
			{
				var type = FindType((string)c["$type"]);
				if (type == null) { Debug.LogError("Resources: unknown component type " + c["$type"]); continue; }
				c.Remove("$type");
				var component = go.AddComponent(type);
				built.Add(component);
				fields.Add(new KeyValuePair<Component, JObject>(component, c));
			}
			foreach (JObject child in json["children"] ?? new JArray()) BuildPrefab(child, go.transform, built, fields);
			return go;
		}

		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Culture = System.Globalization.CultureInfo.InvariantCulture,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			try
			{
				var result = JsonConvert.DeserializeObject(json, type, settings);
				FillNulls(result, 0);
				return result;
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			try { Populate(JObject.Parse(json), objectToOverwrite); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}

		internal static void Populate(JObject json, object target)
		{
			using (var reader = json.CreateReader()) JsonSerializer.Create(settings).Populate(reader, target);
			FillNulls(target, 0);
		}

		/// <summary>Unity's serializer has no null for its classes, lists and arrays: each gets an empty one.</summary>
		static void FillNulls(object obj, int depth)
		{
			if (obj == null || depth > 7 || obj is string || obj.GetType().IsPrimitive) return;
			if (obj is IList list) { foreach (var item in list) if (!(item is Object)) FillNulls(item, depth + 1); return; }
			foreach (var f in SerializedFields.Fields(obj.GetType(), false))
			{
				var t = f.FieldType;
				if (typeof(Object).IsAssignableFrom(t) || t == typeof(string) || t.IsPrimitive || t.IsEnum) continue;
				var value = f.GetValue(obj);
				if (value == null)
				{
					if ((value = SerializedFields.Empty(t)) == null) continue;
					f.SetValue(obj, value);
				}
				FillNulls(value, depth + 1);
				if (t.IsValueType) f.SetValue(obj, value);
			}
		}

		sealed class UnityContractResolver : DefaultContractResolver
		{
			static readonly ObjectReferenceConverter references = new ObjectReferenceConverter();

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var names = new HashSet<string>();
				return SerializedFields.Fields(objectType, SerializedFields.IsEngineType(objectType) && objectType.IsValueType)
					.Where(f => names.Add(f.Name)).Cast<MemberInfo>().ToList();
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				var t = ((FieldInfo)member).FieldType;
				var element = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
				if (typeof(Object).IsAssignableFrom(t)) p.Converter = references;
				else if (element != null && typeof(Object).IsAssignableFrom(element)) p.ItemConverter = references;
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var c = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
				return c;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				// Components and assets are objects with fields, even where they enumerate (Transform).
				if (typeof(Object).IsAssignableFrom(objectType)) return CreateObjectContract(objectType);
				return base.CreateContract(objectType);
			}
		}

		/// <summary>References to engine objects: {"instanceID":N} as Unity writes them, or an asset path.</summary>
		sealed class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("instanceID");
				writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				var token = JToken.Load(reader);
				if (token.Type == JTokenType.String)
				{
					var path = (string)token;
					var asset = Resources.Load(path, objectType);
					var part = asset == null && Resources.PrefabRoot != null ? Resources.PrefabRoot.Find(path) : null;
					if (part != null && objectType == typeof(GameObject)) return part.gameObject;
					if (part != null && typeof(Component).IsAssignableFrom(objectType)) return part.GetComponent(objectType);
					if (asset != null || typeof(ScriptableObject).IsAssignableFrom(objectType) || typeof(Component).IsAssignableFrom(objectType) || objectType.IsAbstract) return asset;
					var placeholder = (Object)Activator.CreateInstance(objectType, true);
					placeholder.name = path.Substring(path.LastIndexOf('/') + 1);
					return placeholder;
				}
				if (token is JObject jo && jo["instanceID"] != null)
				{
					var found = Object.FindByInstanceId((int)jo["instanceID"]);
					return objectType.IsInstanceOfType(found) ? found : null;
				}
				return null;
			}
		}
	}

	public static class RemoteSettings
	{
		public delegate void UpdatedEventHandler();
		public static event UpdatedEventHandler Updated;
		static Dictionary<string, string> values;

		/// <summary>The file the remote config server answers from (stand-in setting); none by default.</summary>
		public static void LoadFile(string path)
		{
			values = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
				foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
					values[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None);
			Updated?.Invoke();
		}

		static Dictionary<string, string> Values
		{
			get { if (values == null) LoadFile(Environment.GetEnvironmentVariable("GAME_REMOTE_SETTINGS")); return values; }
		}

		public static string[] GetKeys() { return Values.Keys.ToArray(); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
	}
}

namespace UnityEngine
{
	/// <summary>Stand-in for Unity's WWW: reads a local file (a path or file:// URL); nothing is fetched from a network.</summary>
	public class WWW : CustomYieldInstruction
	{
		public WWW(string url)
		{
			var path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(path)) bytes = File.ReadAllBytes(path);
			else { bytes = new byte[0]; error = "Couldn't open file " + path; }
		}
		public byte[] bytes { get; }
		public string error { get; }
		public override bool keepWaiting { get { return false; } }
		public void Dispose() { }
	}
}
