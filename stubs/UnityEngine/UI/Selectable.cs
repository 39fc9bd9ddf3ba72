// Stand-in for Unity's UI Selectable, ColorBlock and SpriteState: interactable state (with parent CanvasGroups) and transition settings kept as values.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color32(255, 255, 255, 255),
					highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255),
					disabledColor = new Color32(200, 200, 200, 128)
				};
			}
		}
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] SpriteState m_SpriteState;
		[SerializeField] Graphic m_TargetGraphic;

		/// <summary>
		/// Setting this only stores the flag, unlike Unity, which also refreshes the visual state
		/// and deselects the object when it becomes non-interactable while selected.
		/// </summary>
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

		// As in Unity: interactable, and every CanvasGroup above (up to one ignoring its parents) allows interaction.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled)
						continue;
					if (!g.interactable)
						return false;
					if (g.ignoreParentGroups)
						return true;
				}
			}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		void Press()
		{
			if (IsActive() && IsInteractable())
				m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				Press();
		}

		/// <summary>
		/// This stub only invokes the click, unlike Unity, which also plays the pressed transition.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}
}
