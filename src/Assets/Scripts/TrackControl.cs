using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen stick ("StickPosition" of a stick): the knob follows the finger within radius and springs back to the centre on release.
/// Its horizontal and vertical travel drive the given control axes (None = that axis is off).
/// </summary>
public class TrackControl : TouchControl, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public ControlType horizontal = ControlType.Yaw;
    public ControlType vertical = ControlType.Thrust;

    /// <summary>
    /// Knob travel from the centre, in the parent's units.
    /// </summary>
    public float radius = 60f;

    private RectTransform knob;
    private Vector2 centre;

    void Awake()
    {
        // The knob's starting position is captured once here. Offsets are measured from it, and
        // release returns the knob to it.
        knob = (RectTransform)transform;
        centre = knob.anchoredPosition;
    }

    // Needed so that the pointer-up comes to this object.
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The pointer's movement is turned into the parent's local space so it adds to
        // anchoredPosition. Without a parent, the raw delta is used.
        Vector2 delta = knob.parent != null ? (Vector2)knob.parent.InverseTransformVector(eventData.delta) : eventData.delta;
        // The clamp keeps the knob within radius, so each axis value below stays in -1..1. For
        // example, an offset of (60, 0) with radius 60 sends 1 and 0.
        Move(Vector2.ClampMagnitude(knob.anchoredPosition - centre + delta, radius));
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Move(Vector2.zero);
    }

    void Move(Vector2 offset)
    {
        knob.anchoredPosition = centre + offset;
        SendInput(horizontal, offset.x / radius);
        SendInput(vertical, offset.y / radius);
    }
}
