using System;
using System.Collections;
using System.Net.Sockets;
using UnityEngine;

// Checks at intervals that the drone answers; the main menu treats repeated failures as the drone being offline.
public class DronePingCheck : MonoBehaviour
{
    [SerializeField]
    private float m_Timeout = 1f;

    [SerializeField]
    private float m_RefreshRate = 1f;

    private bool m_LastPingFailed;

    private TcpClient m_Client;

    // Set while the drone is expected to drop off the network (e.g. rebooting after a firmware update).
    public bool doesSkipCheck { get; set; }

    public bool pingCheckIsFailing
    {
        // Skipping also hides a failure recorded before the skip began.
        get { return m_LastPingFailed && !doesSkipCheck; }
    }

    void OnEnable()
    {
        StartCoroutine(CheckPing());
    }

    void OnDisable()
    {
        // Deactivated or destroyed, the check stops at its yield (OnEnable starts it again): close a connection still pending.
        if (m_Client != null)
        {
            m_Client.Close();
        }
    }

    private IEnumerator CheckPing()
    {
        while (true)
        {
            if (!doesSkipCheck)
            {
                // The drone answers when its web server (port 80) takes a connection.
                TcpClient client = m_Client = new TcpClient();
                IAsyncResult connecting = client.BeginConnect(DroneConnection.ipAddress, 80, null, null);
                float time = 0;
                // The timeout counts frame time; the connect attempt keeps running until Close.
                while (!connecting.IsCompleted && time < m_Timeout)
                {
                    yield return null;
                    time += Time.deltaTime;
                }
                // A failure is a connect that did not finish within m_Timeout or finished without
                // connecting.
                m_LastPingFailed = !(connecting.IsCompleted && client.Connected);
                client.Close();
            }
            yield return new WaitForSeconds(m_RefreshRate);
        }
    }
}
