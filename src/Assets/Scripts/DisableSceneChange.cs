/*
 * On a pointer press, disables the assigned GoToLevel component and enables the
 * CloseInstructionScreen component.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DisableSceneChange : MonoBehaviour, IPointerDownHandler
{

    public GoToLevel level;
    public CloseInstructionScreen close;

    public void OnPointerDown(PointerEventData eventData)
    {
        level.enabled = false;
        close.enabled = true;
    }
}
