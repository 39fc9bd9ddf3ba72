using System.Collections;
using UnityEngine;

// Pings the drone's address at intervals; the main menu treats repeated failures as the drone being offline.
public class DronePingCheck : MonoBehaviour
{
    [SerializeField]
    private float m_Timeout = 1f;

    [SerializeField]
    private float m_RefreshRate = 1f;

    private bool m_LastPingFailed;

    // Set while the drone is expected to drop off the network (e.g. rebooting after a firmware update).
    public bool doesSkipCheck { get; set; }

    public bool pingCheckIsFailing
    {
        get { return m_LastPingFailed && !doesSkipCheck; }
    }

    void OnEnable()
    {
        StartCoroutine(CheckPing());
    }

    private IEnumerator CheckPing()
    {
        while (true)
        {
            if (!doesSkipCheck)
            {
                Ping ping = new Ping(DroneConnection.ipAddress);
                float time = 0;
                while (!ping.isDone && time < m_Timeout)
                {
                    yield return null;
                    time += Time.deltaTime;
                }
                m_LastPingFailed = !ping.isDone;
            }
            yield return new WaitForSeconds(m_RefreshRate);
        }
    }
}
