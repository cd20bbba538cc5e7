using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Saves objects as JSON files, one per id, in a folder under Application.persistentDataPath.
/// Save takes a snapshot at once; the snapshots are written by Flush, and only while allowFlush is
/// set. A type with [CloudSerialized] members is stored by those members alone (private ones too);
/// any other type follows Json.NET's own rules.
/// </summary>
public static class Persister
{
	/// <summary>
	/// Marks a field or property to be saved. Private members and private setters are allowed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CloudSerializedAttribute : Attribute
	{
	}

	private const string FILE_EXTENSION = ".json";

	/// <summary> Seconds between the flushes that Update makes. </summary>
	public static float PersisterFlushTimeInSeconds = 5.0f;

	/// <summary> While false, nothing is written or deleted on disk; snapshots wait in memory. </summary>
	public static bool allowFlush = true;

	private static string s_DataPath;
	private static float s_LastFlushTime;

	// Snapshots not yet written, by id.
	private static readonly Dictionary<string, string> s_Pending = new Dictionary<string, string>();

	private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
	{
		ContractResolver = new CloudSerializedContractResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace,
		Formatting = Formatting.Indented,
	};

	public static void Initialize(string relativePath)
	{
		s_DataPath = Path.Combine(Application.persistentDataPath, relativePath);
		s_LastFlushTime = Time.realtimeSinceStartup;
	}

	/// <summary> The absolute save folder. It exists only once something has been flushed. </summary>
	public static string GetDataPath()
	{
		return s_DataPath;
	}

	public static void Save(string id, object source)
	{
		s_Pending[id] = JsonConvert.SerializeObject(source, s_Settings);
	}

	/// <summary>
	/// Fills the saved members of an existing object from the newest snapshot of the id: an unflushed
	/// one, else the file. Without either the object is left as it is.
	/// </summary>
	public static void Load(string id, object target)
	{
		string json;
		if (!s_Pending.TryGetValue(id, out json))
		{
			string path = FilePath(id);
			if (!File.Exists(path))
			{
				return;
			}
			json = File.ReadAllText(path);
		}
		Populate(json, target);
	}

	/// <summary> Sets the saved members of an object back to those of a new object of its type. </summary>
	public static void Reset(object target)
	{
		Populate(JsonConvert.SerializeObject(Activator.CreateInstance(target.GetType(), true), s_Settings), target);
	}

	/// <summary>
	/// Fills the object from the bundled TextAsset "template/id" under Resources, in the save file's
	/// format. A missing template leaves the object as it is.
	/// </summary>
	public static void LoadFromTemplate(string id, object target, string template)
	{
		var asset = Resources.Load<TextAsset>(template + "/" + id);
		if (null == asset)
		{
			Debug.LogWarning("Missing persister template = " + template + "/" + id);
			return;
		}
		Populate(asset.text, target);
	}

	/// <summary> Writes every pending snapshot, when flushing is allowed. </summary>
	public static void Flush()
	{
		if (!allowFlush || 0 == s_Pending.Count)
		{
			return;
		}

		Directory.CreateDirectory(s_DataPath);
		foreach (var pair in s_Pending)
		{
			string path = FilePath(pair.Key);
			string tempPath = path + ".tmp";
			File.WriteAllText(tempPath, pair.Value);
			File.Move(tempPath, path, true);
		}
		s_Pending.Clear();
	}

	/// <summary> Called every frame; flushes once PersisterFlushTimeInSeconds have passed. </summary>
	public static void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (now - s_LastFlushTime < PersisterFlushTimeInSeconds)
		{
			return;
		}
		s_LastFlushTime = now;
		Flush();
	}

	/// <summary> Drops the pending snapshots and, when flushing is allowed, the save folder. </summary>
	public static void DeleteSaves()
	{
		s_Pending.Clear();
		if (allowFlush && null != s_DataPath && Directory.Exists(s_DataPath))
		{
			Directory.Delete(s_DataPath, true);
		}
	}

	private static string FilePath(string id)
	{
		return Path.Combine(s_DataPath, id + FILE_EXTENSION);
	}

	private static void Populate(string json, object target)
	{
		JsonConvert.PopulateObject(json, target, s_Settings);
	}

	/// <summary>
	/// Types with [CloudSerialized] members keep only those (and any [JsonProperty] ones); engine
	/// value types (vectors, colours) keep their public fields; everything else is Json.NET's default.
	/// </summary>
	private class CloudSerializedContractResolver : DefaultContractResolver
	{
		const BindingFlags ALL_INSTANCE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
			{
				members.AddRange(t.GetFields(ALL_INSTANCE));
				members.AddRange(t.GetProperties(ALL_INSTANCE));
			}
			if (members.Any(m => m.IsDefined(typeof(CloudSerializedAttribute), true)))
			{
				return members.Where(m => m.IsDefined(typeof(CloudSerializedAttribute), true) || m.IsDefined(typeof(JsonPropertyAttribute), true)).ToList();
			}

			if (objectType.IsValueType && objectType.Namespace == "UnityEngine")
			{
				return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
			}

			return base.GetSerializableMembers(objectType);
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			if (member.IsDefined(typeof(CloudSerializedAttribute), true))
			{
				property.Ignored = false;
				property.Readable = true;
				var field = member as FieldInfo;
				var prop = member as PropertyInfo;
				property.Writable = null != field ? !field.IsInitOnly : null != prop.GetSetMethod(true);
			}
			return property;
		}
	}
}
