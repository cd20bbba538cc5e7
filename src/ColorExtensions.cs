using System.Globalization;
using UnityEngine;

/// <summary> Colours to and from "#RRGGBB[AA]" hex, the form TextMesh Pro's color tags take. </summary>
public static class ColorExtensions
{
	/// <summary> Parses "RRGGBB" or "RRGGBBAA", with or without a leading '#'. </summary>
	public static Color FromHex(string hex)
	{
		hex = hex.TrimStart('#');
		float r = ParseByte(hex, 0);
		float g = ParseByte(hex, 2);
		float b = ParseByte(hex, 4);
		float a = hex.Length >= 8 ? ParseByte(hex, 6) : 255f;
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	public static string ToHex(this Color color, bool includeAlpha = false)
	{
		string hex = "#" + ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
		return includeAlpha ? hex + ToByte(color.a).ToString("X2") : hex;
	}

	/// <summary> The same colour with another alpha. </summary>
	public static Color WithAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	static float ParseByte(string hex, int index)
	{
		return byte.Parse(hex.Substring(index, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
	}

	static int ToByte(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
	}
}
