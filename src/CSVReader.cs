using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the comma-separated tables under Resources/CSV. The first line names the columns; each
/// cell becomes a boxed int if it is one, else a float, else the string (quotes removed), so a list
/// cell such as {1;2;3} stays text. Lines whose first cell is empty are skipped.
/// </summary>
public static class CSVReader
{
	private const string CSV_FOLDER = "CSV/";

	/// <summary> Rows by their int "id" column; each row keeps every column, id included. </summary>
	public static Dictionary<int, Dictionary<string, object>> Read(string path)
	{
		var table = new Dictionary<int, Dictionary<string, object>>();
		foreach (var row in ReadTable(path))
		{
			object id;
			if (!row.TryGetValue("id", out id) || !(id is int))
			{
				Debug.LogWarning("Row without an int id in " + path);
				continue;
			}
			table[(int)id] = row;
		}
		return table;
	}

	/// <summary> Rows in file order, from a table name without the CSV/ folder. </summary>
	public static List<Dictionary<string, object>> ReadRows(string name)
	{
		return ReadTable(name.StartsWith(CSV_FOLDER) ? name : CSV_FOLDER + name);
	}

	/// <summary>
	/// Each line as a key (first cell) and a value (the rest of the line, so unquoted commas stay
	/// in it), the column-name line included, in file order.
	/// </summary>
	public static Dictionary<string, object> ReadAsKVPMap(string path)
	{
		var map = new Dictionary<string, object>();
		foreach (var line in ReadLines(path))
		{
			int comma = line.IndexOf(',');
			string key = SplitLine(line)[0];
			string value = comma < 0 ? string.Empty : line.Substring(comma + 1).Trim();
			map[key] = ParseCell(value.StartsWith("\"") ? SplitLine(value)[0] : value);
		}
		return map;
	}

	private static List<Dictionary<string, object>> ReadTable(string path)
	{
		var rows = new List<Dictionary<string, object>>();
		List<string> header = null;
		foreach (var line in ReadLines(path))
		{
			var cells = SplitLine(line);
			if (null == header)
			{
				header = cells;
				continue;
			}
			var row = new Dictionary<string, object>();
			for (int i = 0; i < header.Count; ++i)
			{
				row[header[i]] = i < cells.Count ? ParseCell(cells[i]) : string.Empty;
			}
			rows.Add(row);
		}
		return rows;
	}

	/// <summary> Every line of the resource whose first cell is not empty. </summary>
	private static List<string> ReadLines(string path)
	{
		var asset = Resources.Load<TextAsset>(path);
		if (null == asset)
		{
			throw new ArgumentException("Missing CSV resource: " + path);
		}

		var lines = new List<string>();
		foreach (var line in asset.text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
		{
			if (0 < SplitLine(line)[0].Length)
			{
				lines.Add(line);
			}
		}
		return lines;
	}

	/// <summary> Splits on commas outside double quotes; "" inside quotes is a quote. </summary>
	private static List<string> SplitLine(string line)
	{
		var cells = new List<string>();
		var cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; ++i)
		{
			char c = line[i];
			if ('"' == c)
			{
				if (quoted && i + 1 < line.Length && '"' == line[i + 1])
				{
					cell.Append('"');
					++i;
				}
				else
				{
					quoted = !quoted;
				}
			}
			else if (',' == c && !quoted)
			{
				cells.Add(cell.ToString().Trim());
				cell.Length = 0;
			}
			else
			{
				cell.Append(c);
			}
		}
		cells.Add(cell.ToString().Trim());
		return cells;
	}

	private static object ParseCell(string cell)
	{
		int intValue;
		if (int.TryParse(cell, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
		{
			return intValue;
		}
		float floatValue;
		if (float.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
		{
			return floatValue;
		}
		return cell;
	}
}
