// Stand-in for UnityEngine.PlayerPrefs: the values are kept in playerprefs.json in the data folder
// (Application.persistentDataPath), read on first use and written on every change and on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> s_Ints;

		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		static Dictionary<string, int> Ints
		{
			get
			{
				if (s_Ints == null)
				{
					s_Ints = File.Exists(FilePath)
						? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, int>()
						: new Dictionary<string, int>();
				}
				return s_Ints;
			}
		}

		public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out int value) ? value : defaultValue;

		public static void SetInt(string key, int value)
		{
			Ints[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Ints.Clear();
			Save();
		}

		public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Ints, Formatting.Indented));

		internal static void Reset() => s_Ints = null;
	}
}
