using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key, from the key,value table Resources/CSV/text_copy_en. Values may hold
/// string.Format placeholders ({0}...) and "\n" for a line break. A missing key shows as the key.
/// </summary>
public class TextManager
{
	private const string TEXT_TABLE = "CSV/text_copy_en";

	private static TextManager s_Instance;

	private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();
	private readonly HashSet<string> m_MissingKeys = new HashSet<string>();

	/// <summary> Loads the table on first use, so it is ready before GameConfig reads text keys. </summary>
	public static TextManager Instance
	{
		get
		{
			if (null == s_Instance)
			{
				s_Instance = new TextManager();
			}
			return s_Instance;
		}
	}

	private TextManager()
	{
		foreach (var pair in CSVReader.ReadAsKVPMap(TEXT_TABLE))
		{
			m_Texts[pair.Key] = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture).Replace("\\n", "\n");
		}
	}

	public string GetText(string key, params object[] args)
	{
		string text;
		if (null == key || !m_Texts.TryGetValue(key, out text))
		{
			if (m_MissingKeys.Add(key ?? string.Empty))
			{
				Debug.LogWarning("Missing text key = " + key);
			}
			return key;
		}
		if (null == args || 0 == args.Length)
		{
			return text;
		}
		try
		{
			return string.Format(text, args);
		}
		catch (FormatException)
		{
			Debug.LogWarning("Bad format in text key = " + key);
			return text;
		}
	}

	/// <summary> Shows the key's text on a TextMesh Pro label. </summary>
	public void Register(TMPro.TMP_Text label, string key)
	{
		label.text = GetText(key);
	}

	/// <summary> Shows the key's text on a legacy UI label. </summary>
	public void UnityRegister(UnityEngine.UI.Text label, string key)
	{
		label.text = GetText(key);
	}
}
