// Stand-in for Unity's UIBehaviour and EventSystem: the base of UI components and the current selection.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject firstSelectedGameObject;
		GameObject m_Selected;

		public GameObject currentSelectedGameObject { get { return m_Selected; } }

		void OnEnable() { current = this; }
		void OnDisable() { if (current == this) current = null; }
		void Start() { if (m_Selected == null) SetSelectedGameObject(firstSelectedGameObject); }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// Unlike Unity, this stub does not refuse a call made from inside a select or deselect
			// handler.
			if (selected == m_Selected)
				return;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
			m_Selected = selected;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
		}
	}
}
