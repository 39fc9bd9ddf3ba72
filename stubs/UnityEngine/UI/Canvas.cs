// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: they keep the values the UI code sets and reads.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color m_Color = Color.white;
		public void SetColor(Color color) { m_Color = color; }
		public Color GetColor() { return m_Color; }
		public float GetAlpha() { return m_Color.a; }
	}
}
