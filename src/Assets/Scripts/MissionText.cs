/*
 * A pointer click and a direct DoClick both go through onClick, which passes the clicked panel to
 * its listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Mission intro panel: a click (or DoClick) starts the mission.
public class MissionText : MonoBehaviour, IPointerClickHandler
{
    public Text missionText;

    internal MissionClickedEvent onClick = new MissionClickedEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        DoClick();
    }

    public void DoClick()
    {
        onClick.Invoke(this);
    }

    /// <summary>
    /// A concrete subclass, so that the generic UnityEvent taking a MissionText can be created.
    /// </summary>
    public class MissionClickedEvent : UnityEvent<MissionText>
    {
    }
}
