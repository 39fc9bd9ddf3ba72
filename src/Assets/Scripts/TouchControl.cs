using UnityEngine;

/// <summary>
/// Base of the on-screen flight controls. Disabling it (as the results do) stops its input.
/// </summary>
public class TouchControl : MonoBehaviour
{
    private Control control;

    /// <summary>
    /// Sends a stick value (-1..1) to the drone, scaled as the gamepad input in PadControl is.
    /// </summary>
    protected void SendInput(ControlType type, float value)
    {
        // Cached once found; the search repeats on every call until a Control exists.
        if (control == null)
            control = FindObjectOfType<Control>();
        if (control == null || type == ControlType.None)
            return;

        if (type == ControlType.Thrust)
        {
            // With snap on, -1..1 maps to 0..1, so 0 gives 1500; otherwise Lerp clamps, so
            // negatives give 1000.
            if (control.leftStickVerticalSnap)
                value = Mathf.InverseLerp(-1f, 1f, value);
            control.SetInput(type, Mathf.Lerp(1000f, 2000f, value));
        }
        else
        {
            control.SetInput(type, value * 500f);
        }
    }
}
