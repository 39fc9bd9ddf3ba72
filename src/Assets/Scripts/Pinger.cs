using System.Collections;
using SRF;
using UnityEngine;

public class Pinger : MonoBehaviour
{
    /// <summary>
    /// Adresse IP to ping
    /// </summary>
    [Header("Address")][SerializeField]
    private string m_IPAddress = internetAddress;

    /// <summary>
    /// Adresse IP pinged unless the scene names another
    /// </summary>
    public static string internetAddress = "8.8.8.8";

    /// <summary>
    /// Maximum allowed time before connection is considered failed
    /// </summary>
    [Header("Timers")][SerializeField]
    private float m_Timeout = 1f;

    /// <summary>
    /// Time between tests
    /// </summary>
    [SerializeField]
    private float m_RefreshRate = 1f;

    /// <summary>
    /// Success callbacks
    /// </summary>
    [Header("Results")] [SerializeField]
    private GameObject[] m_OnSuccess;

    /// <summary>
    /// Fail callbacks
    /// </summary>
    [SerializeField]
    private GameObject[] m_OnFail;

    /// <summary>
    /// Timer
    /// </summary>
    private float m_Timer;

    /// <summary>
    /// Is test already under way?
    /// </summary>
    private bool m_IsAlreadyPinging;

    private void OnValidate()
    {
        // Zero means a ping is attempted every frame; BeginPing still allows only one at a time.
        m_RefreshRate = Mathf.Max(0, m_RefreshRate);
    }

    public void Update()
    {
        if (m_Timer <= 0)
        {
            // Adding rather than assigning carries over any overshoot below zero, keeping the
            // interval steady.
            m_Timer += m_RefreshRate;
            BeginPing();
        }
        else
        {
            m_Timer -= Time.deltaTime;
        }
    }

    public void BeginPing()
    {
        // While one ping is running, further requests are dropped rather than queued.
        if(m_IsAlreadyPinging)
            return;

        StartCoroutine(Ping(m_IPAddress));
    }

    private IEnumerator Ping(string ip)
    {
        m_IsAlreadyPinging = true;

        Ping ping = new Ping(ip);

        float time = 0;
        bool timedOut = false;

        while (!ping.isDone)
        {
            yield return null;

            time += Time.deltaTime;

            // Time is counted in frame deltas after each yield, so the timeout resolves to whole
            // frames.
            if (time >= m_Timeout)
            {
                timedOut = true;
                break;
            }
        }

        // A completed ping with a negative time is treated as a failure as well.
        if (timedOut || ping.time < 0)
        {
            // Failure!

            if (m_OnSuccess != null)
                m_OnSuccess.SetAllActive(false);

            if (m_OnFail != null)
                m_OnFail.SetAllActive(true);
        }
        else
        {
            // Success!

            if (m_OnSuccess != null)
                m_OnSuccess.SetAllActive(true);

            if (m_OnFail != null)
                m_OnFail.SetAllActive(false);
        }
        
        m_IsAlreadyPinging = false;
    }
}
