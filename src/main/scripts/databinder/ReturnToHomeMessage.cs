using UnityEngine;

/// <summary>
/// Handles visibility behaviour of Return To Home message.
/// </summary>
public class ReturnToHomeMessage : MonoBehaviour
{
    private JSONInstance manager;
    public GameObject messageGameObject;

   
    public NotificationQueue notificationQueue;

    // Use this for initialization
    void Start ()
    {
        manager = JSONInstance.GetInstance();
        messageGameObject.SetActive(false);
    }

    /// <summary>
    /// Calls visibility through notification queue.
    /// </summary>
    void Update ()
    {
        bool showMessage = manager.Telemetry_ReturnToHomeMode;
        if (showMessage)
        {
            notificationQueue.Add(messageGameObject, 50);
        }
        else
        {
            notificationQueue.Remove(messageGameObject);
        }
    }
}
