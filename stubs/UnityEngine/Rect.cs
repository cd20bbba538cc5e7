// Stand-in for UnityEngine.Rect (2D rectangle struct): the members the game and the UI stand-in call.
using System;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		float m_XMin, m_YMin, m_Width, m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

		/// <summary>
		/// These are read-only in this stub. Unity's Rect.x and Rect.y also have setters.
		/// </summary>
		public float x => m_XMin;
		public float y => m_YMin;
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }
		public float xMin => Math.Min(m_XMin, m_XMin + m_Width);
		public float yMin => Math.Min(m_YMin, m_YMin + m_Height);
		public float xMax => Math.Max(m_XMin, m_XMin + m_Width);
		public float yMax => Math.Max(m_YMin, m_YMin + m_Height);

		public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
		public Vector2 size => new Vector2(m_Width, m_Height);
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);

		public bool Equals(Rect o) => m_XMin.Equals(o.m_XMin) && m_YMin.Equals(o.m_YMin) && m_Width.Equals(o.m_Width) && m_Height.Equals(o.m_Height);
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}
}
