/*
 * Lets the user scroll a list of saved-map entries or swipe one entry left, and animates the rows
 * below an entry being removed. Entries are refetched every Update, so m_SelectedEntry and
 * m_DeletingAt index the current array. Each press is classified once, after a small amount of
 * travel, as a swipe or a scroll; while m_DeletingAt is valid, pointer input is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;

public class LoadedMapsScroller : MonoBehaviour
{
	/// <summary>
	/// Seconds after the last scroll event before scrolling locks, pixels of travel before a
	/// gesture is classified, and seconds the gap takes to close.
	/// </summary>
	const float SCROLL_TIME_MAX = 0.1f;
	const float DRAG_THRESHHOLD = 10f;
	const float DELETE_MOVE_TIME = 0.5f;

	[SerializeField]
	ScrollRect m_ScrollRect;

	[SerializeField]
	SaveLoadMap m_SaveLoadMap;

	DeleteMap[] m_Entries;

	Vector2 m_DragStart;
	Vector2 m_LocalDiff;

	bool m_IsDragging;
	bool m_DragThresholdMet;
	float m_ScrollTimer;

	int m_DeletingAt = -1;
	float m_DeletingTimer;

	public int m_SelectedEntry = -1;

	VerticalLayoutGroup m_VerticalGroup;
	ContentSizeFitter m_Fitter;

	float m_RowLength;

	bool IsDeleting
	{
		get { return 0 <= m_DeletingAt && m_DeletingAt < m_Entries.Length; }
	}

	void Awake()
	{
		m_VerticalGroup = GetComponentInChildren<VerticalLayoutGroup>();
		m_Fitter = m_VerticalGroup.GetComponent<ContentSizeFitter>();
	}

	void Update()
	{
		m_Entries = FindObjectsOfType<DeleteMap>();
		System.Array.Reverse(m_Entries);
		ScrollUpdate();
		DeleteUpdate();
	}

	public void OnPointerDown(BaseEventData baseData)
	{
		if(IsDeleting)
			return;

		PointerEventData data = (PointerEventData)baseData;

		m_DragStart = data.position;
		m_DragThresholdMet = false;
		m_IsDragging = true;
	}

	public void OnDrag(BaseEventData baseData, int selectedEntry)
	{	   

		PointerEventData data = (PointerEventData)baseData;

		if(IsDeleting)
			return;

		Debug.Log(selectedEntry + " dragging! " + m_Entries.Length   );


		//Already active
		if(m_SelectedEntry != -1)
		{
			Vector2 localDrag;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Entries[m_SelectedEntry].rectTransform, data.position, data.pressEventCamera, out localDrag))
			{
				// The row offset is read once from the first entry's MainRow and reused while it
				// is nonzero.
				if(m_RowLength == 0 && m_Entries.Length >= 1)
				{
					Debug.Log("HERE " + (m_Entries[0].MainRow.anchoredPosition));
					m_RowLength = m_Entries[0].MainRow.anchoredPosition.x;
				}


				// Clamping to 0 lets the row slide only leftward.
				m_Entries[m_SelectedEntry].MainRow.localPosition = new Vector3(Mathf.Min(0f,localDrag.x - m_RowLength), m_Entries[m_SelectedEntry].MainRow.localPosition.y, 0);
			}
		}

		//Freshly active
		else 
		{
			// Later drag events are ignored until OnPointerUp clears the flag.
			if(m_DragThresholdMet)
				return;
			
			Vector2 diff = data.position - m_DragStart;

			Debug.Log(diff.magnitude);
			// Example: diff (-15, 4) is about 15.5 long and mostly leftward, so the entry under
			// the pointer is picked and scrolling locks; diff (3, -12) enables scrolling instead.
			if(diff.magnitude >= DRAG_THRESHHOLD)
			{
				
				float absX = Mathf.Abs(diff.x);
				float absY = Mathf.Abs(diff.y);

				if(absX > absY)
				{
					if(diff.x < 0)
					{ 
						int foundScreen = FindCanvas(data.position, data.pressEventCamera);
						if(foundScreen != -1 && !m_Entries[foundScreen].InDeletedState)
						{
							RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Entries[foundScreen].rectTransform, data.position, data.pressEventCamera, out m_LocalDiff);
							m_SelectedEntry = foundScreen;
							EnableScroll(false);
						}
						else
						{
							EnableScroll(true);
						}
					}
					else
					{
						EnableScroll(true);
					}
				}
				else
				{
					EnableScroll(true);
				}
 
				m_DragThresholdMet = true;
			}
		}
	}

	public void OnPointerUp(BaseEventData baseData)
	{
		PointerEventData data = (PointerEventData)baseData;

		if(IsDeleting)
			return;

		if(m_SelectedEntry != -1)
		{
			// A swiped entry is handed to MoveToCentre, and drag state is cleared for the next
			// press.
			m_Entries[m_SelectedEntry].MoveToCentre();
		}
 
		m_SelectedEntry = -1;
		m_DragThresholdMet = false;
		m_IsDragging = false;
	}

	public void ResetSelectedIndex()
	{
		m_SelectedEntry = -1;
	}

	/// <summary>
	/// Returns the first active entry containing the screen point, or -1.
	/// </summary>
	int FindCanvas(Vector2 pos, Camera cam)
	{
		for(int i = 0; i < m_Entries.Length; i++)
		{
			if(!m_Entries[i].Active)
				continue;

			if(RectTransformUtility.RectangleContainsScreenPoint(m_Entries[i].rectTransform, pos, cam))
			{
				return i;
			}
		}

		return -1;
	}

	void EnableScroll(bool enable)
	{
		if(enable)
			m_ScrollRect.vertical = true;
		else
			m_ScrollRect.vertical = false;
	}

	// Catch scroll event so current entry does not tweak during move
	public void ScrollerMoved(Vector2 movement)
	{
		m_ScrollTimer = 0;
	}

	/// <summary>
	/// Runs only while no press is active: 0.1 s after the last ScrollerMoved call, vertical
	/// scrolling is disabled again.
	/// </summary>
	void ScrollUpdate()
	{
		if(m_IsDragging)
			return;

		if(m_ScrollTimer >= SCROLL_TIME_MAX)
			return;

		m_ScrollTimer = Mathf.Min(SCROLL_TIME_MAX,m_ScrollTimer + Time.deltaTime);
		if(m_ScrollTimer >= SCROLL_TIME_MAX)
		{
			m_ScrollRect.vertical = false;
		}
	}

	void DeleteUpdate()
	{ 
		if(m_DeletingAt < 0 || m_Entries.Length <= m_DeletingAt)
			return;

		float absPosition = 0;

		float heightBeingDeleted = m_Entries[m_DeletingAt].rectTransform.sizeDelta.y;

		for(int i = 0; i < m_Entries.Length; i++)
		{
			if(!m_Entries[i].Active)
				continue;

			float height = m_Entries[i].rectTransform.sizeDelta.y;
			// absPosition is the running total of active heights, so here it reaches this entry's
			// bottom edge.
			absPosition += height;

			if(i <= m_DeletingAt)
				continue;
			
			// Example: rows of height 100, pivot 0.5, first row deleting: the second row has
			// absPosition 200, heightPivot 50, oldY 150 and newY 50, so it moves from y -150 to
			// -50.
			float heightPivot = Mathf.Lerp(0,height,m_Entries[i].rectTransform.pivot.y);

			float oldY = absPosition + heightPivot - height;
			float newY = absPosition + heightPivot - height - heightBeingDeleted;

			m_Entries[i].rectTransform.localPosition = new Vector3(0, (Mathfx.Hermite(-oldY, -newY, m_DeletingTimer/DELETE_MOVE_TIME)),0);
		}

		// When the timer reaches DELETE_MOVE_TIME the deleted entry goes inactive, the layout
		// components are enabled again, and m_DeletingAt returns to -1, which ends IsDeleting.
		m_DeletingTimer = Mathf.Min(DELETE_MOVE_TIME, m_DeletingTimer + Time.deltaTime);
		if(m_DeletingTimer >= DELETE_MOVE_TIME)
		{
			m_Entries[m_DeletingAt].Active = false;
			m_VerticalGroup.enabled = true;
			m_Fitter.enabled = true;
			m_DeletingAt = -1; 
		}
	}
}
