/*
 * On start, applies DroneSelect's stored guard setting and hover colour to whichever of those two
 * components this object carries.
 */
using UnityEngine;

public class PreviewColourAndGuards : MonoBehaviour
{
    void Start()
    {
        if (GetComponent<DroneGuardController>() != null)
            GetComponent<DroneGuardController>().ToggleGuards(DroneSelect.guardsEnabled);
        if (GetComponent<HoverColourChange>() != null)
            GetComponent<HoverColourChange>().SetColour(DroneSelect.hoverRacerColour);
    }
}
