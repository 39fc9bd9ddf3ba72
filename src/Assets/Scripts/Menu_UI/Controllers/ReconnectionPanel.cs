/*
 * Shows and hides a panel through its CanvasGroup: a disconnection reveals it and destroys the
 * current connection objects, and Continue hides it again and spawns a fresh BLEController prefab.
 */
using UnityEngine;

public class ReconnectionPanel : MonoBehaviour
{

    void Start()
    {
        GetComponent<CanvasGroup>().alpha = 0;
        // Raycasts are blocked only while the panel is visible, so hidden it lets clicks reach the
        // controls beneath.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void DisconnectedBLE()
    {
        GetComponent<CanvasGroup>().alpha = 1;
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        GameObject.Destroy(GameObject.FindObjectOfType<ConnectedBLEController>());
        GameObject.Destroy(GameObject.FindObjectOfType<DroneBLE>());
        GameObject.Destroy(GameObject.FindObjectOfType<ConnectBLE>());
    }

    public void Continue()
    {
        GetComponent<CanvasGroup>().alpha = 0;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        Instantiate(Resources.Load("BLEController", typeof(GameObject)));
    }
}
