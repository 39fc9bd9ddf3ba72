using UnityEngine;

/// <summary>
/// Controls the compass UI rotation in flight to match the drone
/// </summary>
public class CompassController : MonoBehaviour
{
    /// <summary>
    /// Current Compass State
    /// </summary>
    private enum CompassState
    {
        Lerp,
        Idle
    }

    /// <summary>
    /// <see cref="RectTransform"/> instance of the compass graphic
    /// </summary>
    private RectTransform m_CompassRect;

    /// <summary>
    /// Start of the pos X value in UI
    /// </summary>
    public float CompassStartX;
    /// <summary>
    /// End of the pos X value in UI
    /// </summary>
    public float CompassEndX = -642;

    /// <summary>
    /// Target angle for lerping
    /// </summary>
    private float m_TargetDegreeAngle;
    /// <summary>
    /// Current angle calculated from ui pox x
    /// </summary>
    private float m_CurrentAngle;

    /// <summary>
    /// Timer for lerping
    /// </summary>
    private float m_LerpTimer;

    /// <summary>
    /// Current state
    /// </summary>
    private CompassState m_CurrentState = CompassState.Idle;

    /// <summary>
    /// Target pos x for lerping
    /// </summary>
    private float m_TargetPos;

    /// <summary>
    /// Unity function for initialisation
    /// </summary>
    private void Awake()
    {
        m_CompassRect = gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Update run every frame
    /// </summary>
    private void Update()
    {
        if(m_CompassRect == null)
        {
            Debug.LogWarning("Compass rect not found");
            return;
        }
        // Update the compass target angle for lerping
        float dir = JSONInstance.GetInstance().Telemetry_MAG_Y;
        SetTargetAngle(dir);

        LerpCompass();
    }

    /// <summary>
    /// Handles the lerping of the compass rotation.
    /// </summary>
    private void LerpCompass()
    {
        switch (m_CurrentState)
        {
            case CompassState.Lerp:

                // The timer grows by deltaTime, so a lerp takes about one second.
                float timer = m_LerpTimer + Time.deltaTime;
                m_LerpTimer = Mathf.Min(1, timer);

                // LerpAngle clamps t to 0..1 and goes the short way around 0/360.
                float angle = Mathf.LerpAngle(m_CurrentAngle, m_TargetDegreeAngle, timer);
                float posX = TranslateAngleToPosX(angle);
                
                m_CompassRect.localPosition = new Vector3(posX, m_CompassRect.localPosition.y, m_CompassRect.localPosition.z);

                if (m_LerpTimer >= 1)
                {
                    m_CurrentState = CompassState.Idle;
                }
                break;
            case CompassState.Idle:
                break;
        }
    }

    /// <summary>
    /// Converts the angle to a pos x from the defined start and end.
    /// </summary>
    /// <param name="degrees">Angle between 0 - 360</param>
    /// <returns></returns>
    private float TranslateAngleToPosX(float degrees)
    {
        degrees = Normalise(degrees, 0, 360);
        // Linear over 0..360. With a start of 0 and an end of -642, 90 degrees gives -160.5.
        return CompassStartX + (CompassEndX- CompassStartX)/(360)*degrees;
    }

    private float TranslatePosXtoAngle(float posX)
    {
        // Inverse of TranslateAngleToPosX. CompassStartX and CompassEndX must differ.
        return ((posX - CompassStartX)*360)/(CompassEndX - CompassStartX);
    }

    /// <summary>
    /// Sets the target angle to lerp to
    /// </summary>
    /// <param name="degrees">Angle between 0 - 360</param>
    public void SetTargetAngle(float degrees)
    {
        // Update calls this every frame. Returning for an unchanged target keeps the running lerp
        // from being restarted each frame.
        if (m_CurrentState == CompassState.Lerp && Normalise(degrees, 0, 360) == m_TargetDegreeAngle)
        {
            return;
        }
        // A new lerp starts from the angle the graphic currently shows, even mid-lerp.
        m_CurrentAngle = TranslatePosXtoAngle(m_CompassRect.localPosition.x);

        if (Normalise(degrees, 0, 360) == m_CurrentAngle)
        {
            return;
        }
        m_TargetDegreeAngle = Normalise(degrees, 0, 360);

        m_CurrentState = CompassState.Lerp;
        m_LerpTimer = 0;
    }


    private float Normalise(float value, float start, float end)
    {
        float width = end - start;
        float offsetValue = value - start;   // value relative to 0

        // The result is in [start, end). -30 gives 330 and 725 gives 5.
        return (offsetValue - (Mathf.Floor(offsetValue / width) * width)) + start;
        // + start to reset back to start of original range
    }
}
