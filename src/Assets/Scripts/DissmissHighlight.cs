/*
 * When the pointer enters, sets this object's Image color to opaque white, clearing any tint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DissmissHighlight : MonoBehaviour, IPointerEnterHandler {

    public void OnPointerEnter(PointerEventData eventData)
    {
        GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }
}
