// Stand-in for Unity's UI ScrollRect, layout groups, ContentSizeFitter and Outline: settings kept as values (no layout or drawing is done).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Unlike Unity's ScrollRect, this one has no content or viewport and does not move anything
	/// when dragged. It keeps only the two axis flags.
	/// </summary>
	public class ScrollRect : UIBehaviour
	{
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public class VerticalLayoutGroup : LayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }
	}

	public class ContentSizeFitter : UIBehaviour { }

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
	}

	public class Outline : Shadow { }
}
