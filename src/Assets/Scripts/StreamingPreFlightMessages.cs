/*
 * Shows the pre-flight messages once the connecting object is inactive, until dismissal hides them
 * and removes this component.
 */
using UnityEngine;

public class StreamingPreFlightMessages : MonoBehaviour
{
    public GameObject connecting;
    public GameObject preFlightMessages;

    private bool dismiss;

    void Update()
    {
        if (connecting.activeInHierarchy) return;
        if (!dismiss) preFlightMessages.SetActive(true);

    }

    public void HandleAuthorisationDialogueDismissed()
    {
        dismiss = true;
        preFlightMessages.SetActive(false);
        Destroy(this);
    }
}
