/*
 * Shows a notice when telemetry reports headfree mode switching on, and optionally another when it
 * switches off, using a four-state machine stepped in Update. Each notice is added to the
 * notification queue, held fully opaque for two seconds of the time it is actually shown, faded
 * out over about one second, then removed. The telemetry manager fetched in Start is polled every
 * frame to detect each switch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VR;

public class HeadlessMessage : MonoBehaviour
{
    JSONInstance manager;

    [Header("====GameObjects=====")]
    public GameObject messageGameObject;                        //HeadFree Mode message
    public GameObject OffMessageGameObject;                     //Disabled HeadFree mode message
    [Header("scripts")]
    public NotificationQueue notificationQueue;     //Notification System
    public CanvasGroup canvasGroup;                             //Changes color of the text

    /// <summary>
    /// Taken from the off-message object in Start; stays null when no off-message object is
    /// assigned.
    /// </summary>
    CanvasGroup m_OffCanvasGroup;

    State m_CurrentState = State.Idle;

    /// <summary>
    /// Seconds left at full opacity; reset to 2 whenever a notice is queued and counted down only
    /// while that notice is showing.
    /// </summary>
    float timer = 2;

    enum State
    {
        Idle,
        OnLerpOut,
        HeadfreemMode,
        OffLerpOut
    }

    //Start is called before the first frame update
    void Start()
    {
        manager = JSONInstance.GetInstance();
        messageGameObject.SetActive(false);
        canvasGroup.alpha = 1;

        if (OffMessageGameObject)
        {
            OffMessageGameObject.SetActive(false);
        }

        if (OffMessageGameObject)
        {
            m_OffCanvasGroup = OffMessageGameObject.GetComponent<CanvasGroup>();
        }

        if (m_OffCanvasGroup)
        {
            m_OffCanvasGroup.alpha = 1;
        }
    }

    //Update is called once per frame
    void Update()
    {
        switch (m_CurrentState)
        {
            case State.Idle:
                if (manager.Telemetry_HeadfreeMode)
                {
                    canvasGroup.alpha = 1;
                    notificationQueue.Add(messageGameObject, 40);
                    m_CurrentState = State.OnLerpOut;
                    timer = 2;
                }
                break;
                
            case State.OnLerpOut:
                // Once the hold has run out, alpha drops by deltaTime each frame, so a notice
                // fades from 1 to 0 in about one second, e.g. around 60 frames at 60 fps.
                if (timer < 0)
                {
                    if (messageGameObject.activeSelf)
                    {
                        canvasGroup.alpha = Mathf.Max(0, canvasGroup.alpha - Time.deltaTime);
                    }
                }
                else
                {
                    canvasGroup.alpha = 1;
                    // The hold only counts down while the queue has the notice active, so waiting
                    // behind other notices does not use up its display time.
                    if (messageGameObject.activeSelf)
                    {
                        timer -= Time.deltaTime;
                    }
                }

                // Reaching zero alpha ends the notice: it leaves the queue and the machine moves
                // on.
                if (canvasGroup.alpha <= 0)
                {
                    notificationQueue.Remove(messageGameObject);
                    m_CurrentState = State.HeadfreemMode;
                }
            break;

            case State.HeadfreemMode:
                // With no off-message object there is nothing to show, so leaving headfree mode
                // just returns to Idle.
                if (!OffMessageGameObject && !manager.Telemetry_HeadfreeMode)
                {
                    m_CurrentState = State.Idle;
                }
                else if (!manager.Telemetry_HeadfreeMode)
                {
                    m_OffCanvasGroup.alpha = 1;
                    notificationQueue.Add(OffMessageGameObject, 40);
                    m_CurrentState = State.OffLerpOut;
                    timer = 2;
                }
                break;

            case State.OffLerpOut:
                 if (timer < 0)
                {
                    if (OffMessageGameObject.activeSelf)
                    {
                        m_OffCanvasGroup.alpha = Mathf.Max(0, m_OffCanvasGroup.alpha - Time.deltaTime);
                    }
                }
                else
                {
                    m_OffCanvasGroup.alpha = 1;
                    if (OffMessageGameObject.activeSelf)
                    {
                        timer -= Time.deltaTime;
                    }
                }

                if (m_OffCanvasGroup.alpha <= 0)
                {
                    notificationQueue.Remove(OffMessageGameObject);
                    m_CurrentState = State.Idle;
                }
                break;                
        }
    }
}
