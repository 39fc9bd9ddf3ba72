/*
 * Holds back level changes while flying. It shows an exit prompt when the takeoff state is
 * ArmedForFlight or later, or a recording prompt while the live-view controller records; otherwise
 * it loads the level as usual. Update logs the takeoff state about every five seconds.
 */
using UnityEngine;


public class GoToLevelInFlightScene : GoToLevel
{
    [SerializeField]
    GameObject m_ExitPrompt;

    [SerializeField]
    GameObject m_RecordingPrompt;

    [SerializeField]
    LiveViewPost2015Controller m_P2015Controller;

    private JSONInstance manager;

    private float m_Timer;

    void Awake() {
        manager = JSONInstance.GetInstance();
    }

    void Update()
    {
        if (m_Timer <= 0)
        {
            // Adding rather than assigning carries any overshoot into the next five-second
            // interval.
            m_Timer += 5f;

            Debug.Log("Takeoff State : " + manager.Telemetry_TakeoffState);
        }
        else
        {
            m_Timer -= Time.deltaTime;
        }
    }

    protected override void BeginDelay() {
        if(manager == null) {
            base.BeginDelay();
        }

        // Are we NOT landed?
        if (manager.Telemetry_TakeoffState >= (int)TelemetryTakeoff.ArmedForFlight)
        {         
            if (m_ExitPrompt != null)
            {
                m_ExitPrompt.SetActive(true);
            }
        }
        else if(m_P2015Controller.doRecord)
        {
            if (m_RecordingPrompt != null) {
                m_RecordingPrompt.SetActive(true);
            }
        }
        else {
            base.BeginDelay();
        }
    } 
}
