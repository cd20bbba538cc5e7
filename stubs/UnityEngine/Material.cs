// Stand-in for UnityEngine.Material: no shader; keeps the colours and the texture set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

		public Material() { }

		/// <summary>A copy of another material, named like Unity's instances ("name (Instance)").</summary>
		public Material(Material source)
		{
			name = source.name + " (Instance)";
			mainTexture = source.mainTexture;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get; set; }

		public void SetColor(string name, Color value) => m_Colors[name] = value;
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : (name == "_Color" ? Color.white : default(Color));

		public void SetTextureScale(string name, Vector2 value) { }
	}
}
