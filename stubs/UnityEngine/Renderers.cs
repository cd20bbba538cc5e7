// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer and SkinnedMeshRenderer: nothing is drawn; the
// renderer keeps its enabled state, materials and sprite for the game to read back.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set { m_Materials = new[] { value }; m_Instanced = false; }
		}

		/// <summary>As in Unity, the first read makes this renderer its own copy of its materials.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
					m_Materials = new[] { new Material() };
				Instance();
				return m_Materials[0];
			}
		}

		public Material[] materials
		{
			get { Instance(); return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = true; }
		}

		void Instance()
		{
			if (m_Instanced)
				return;
			for (int i = 0; i < m_Materials.Length; i++)
				if (m_Materials[i] != null)
					m_Materials[i] = new Material(m_Materials[i]);
			m_Instanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}
}
