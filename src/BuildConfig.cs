using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Configuration which is populated from the config resource files.
/// </summary>
public static class BuildConfig
{
	/// <summary>
	/// Clearing on static cleanup makes Initialize or StaticInit rebuild the dictionary.
	/// </summary>
	[StaticCleanAttribute]
	public static void StaticClean()
	{
		m_settings = null;
	}

	[StaticInit(1000)]
	public static void StaticInit()
	{
		if (m_settings == null)
		{
			m_settings = new Dictionary<string,string>();
		}
	}

	static void LoadConfig(string fileName)
	{
		var asset = Resources.Load(fileName) as TextAsset;
		if (null != asset && asset.text != null)
		{
			// PopulateObject overwrites keys already present, so later files override earlier
			// ones.
			JsonConvert.PopulateObject(asset.text, m_settings);
		}
	}
	
	/// <summary>
	/// Initialize the configuration settings.
	/// This should only be done during startup.
	/// </summary>
	public static void Initialize()
	{
		if (m_settings == null)
		{
			StaticInit();
		}

		// Clears first so repeated Initialize calls don't keep stale keys.
		m_settings.Clear();
		m_settings["buildDate"] = DateTime.Now.ToString();
		m_settings["bundleID"] = Application.bundleIdentifier;
		if (Application.isEditor && Directory.Exists(".git"))
		{
			string branch = File.ReadAllText(".git/HEAD");
			branch = branch.TrimEnd(new char[] { '\n', '\r', '\t', ' ' });
			m_settings["buildBranch"] = branch;
		}
		
		// Load order sets precedence: defaults, then build, then user, each overriding the
		// previous.
		LoadConfig("config-defaults");
		LoadConfig("config-build");
		LoadConfig("config-user");
		
		// Reload if necessary
		if (m_settings.ContainsKey("environment"))
		{
			// The environment setting names a further resource file loaded last, so it overrides
			// all others.
			LoadConfig(m_settings["environment"]);
		}
	}
	
	/// <summary>
	/// Gets the specified setting, the result can be null.
	/// </summary>
	public static string Get(string key)
	{
		string result = null;
		// Throws if Initialize or StaticInit has not created the dictionary yet.
		m_settings.TryGetValue(key, out result);
		return result;
	}

	static Dictionary<string,string> m_settings = null;
}
