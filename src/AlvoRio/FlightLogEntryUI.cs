/*
 * Drives one row of a flight log list that is swiped sideways to delete. Each frame, Update runs
 * the delete fade, then the alpha refresh, then the slide animation. The row's horizontal offset
 * sets both the background alpha and how visible the deleted overlay is. On release, MoveToCentre
 * either marks the row deleted, queues it with the parent scroller and slides it fully left, or
 * slides it back to zero; UndoDelete reverses this. SetScroller must run before any call that
 * reaches m_ParentScroller, or those calls throw.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlightLogEntryUI : MonoBehaviour
{
    private const float MAXTIME = 0.3f;
    private const float MAXDELETETIME = 0.3f;
    /// <summary>
    /// Offsets in local units: from 0 to 50 the background fades in, and from 50 to 400 the deleted
    /// overlay fades in.
    /// </summary>
    private const float BACKGROUND_LERP_VAL = 50f;
    private const float DELETED_LERP_VAL = 400f;

    public int ID { get; private set; }
    public RectTransform rectTransform { get; private set; }
    public CanvasGroup canvasGroup { get; private set; }

    [Header("Components")]
    [SerializeField] private RectTransform m_MainRow;
    public RectTransform MainRow { get { return m_MainRow; } }
    [SerializeField] private Image m_Background;
    [SerializeField] private RectTransform m_DeletedUI;
    [SerializeField] private GameObject m_ExportButtonGameObject;
    [SerializeField] private GameObject m_NothingToExportButtonGameObject;

    [Header("Data")]
    [SerializeField] private Text m_Date;
    [SerializeField] private Text m_Location;
    [SerializeField] private Text m_Time;
    [SerializeField] private Text m_FlightTime;
    [SerializeField] private Text m_Distance;
    [SerializeField] private Text m_Altitude;
    [SerializeField] private Text m_Photos;
    [SerializeField] private Text m_Videos;

    private FlightLogScroller m_ParentScroller;
    private CanvasGroup m_DeletedGroup;
    private bool m_IsMoving;
    private bool m_IsDeleting;
    private float m_Timer;
    private float m_DeletingTimer;
    /// <summary>
    /// The release position, so the slide eases from where the finger left the row instead of
    /// jumping.
    /// </summary>
    private float m_XPosAtBeginMove;

    public FlightActivity Activity { get; private set; }
    public bool InDeletedState { get; private set; }
    public bool Active
    {
        get { return gameObject.activeInHierarchy; }
        set { gameObject.SetActive(value); }
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        // m_DeletedUI must carry a CanvasGroup, because AlphaUpdate and DeleteUpdate use
        // m_DeletedGroup without a null check.
        m_DeletedGroup = m_DeletedUI.GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        // DeleteUpdate runs first and AlphaUpdate skips while deleting, so the overlay it disables
        // is not turned back on in the same frame.
        DeleteUpdate();
        AlphaUpdate();
        ResetPositionUpdate();
    }

    private void AlphaUpdate()
    {
        if (m_IsDeleting)
        {
            return;
        }
        // Example: at x = -225 the background alpha is 1 and the overlay alpha is InverseLerp(50,
        // 400, 225) = 0.5.
        float dist = Mathf.Abs(m_MainRow.localPosition.x);
        float val = Mathf.Clamp01(dist / BACKGROUND_LERP_VAL);
        m_Background.color = new Color(m_Background.color.r, m_Background.color.g, m_Background.color.b, val);

        float b = Mathf.Clamp01(Mathf.InverseLerp(BACKGROUND_LERP_VAL, DELETED_LERP_VAL, dist));
        m_DeletedGroup.alpha = b;
        // Below 0.1 alpha the overlay takes no clicks. Once shown, ignoreParentGroups makes its
        // own settings override the row's CanvasGroup.
        bool isOn = (b > 0.1f);
        m_DeletedGroup.blocksRaycasts = isOn;
        m_DeletedGroup.interactable = isOn;
        m_DeletedGroup.ignoreParentGroups = isOn;
    }

    private void ResetPositionUpdate()
    {
        if (!m_IsMoving)
        {
            return;
        }
        // A deleted row always ends one full width to the left, even after a swipe to the right,
        // because MoveToCentre tests the absolute offset.
        float target = InDeletedState ? -m_MainRow.rect.width : 0f;
        float x = Mathfx.Sinerp(m_XPosAtBeginMove, target, m_Timer / MAXTIME);
        m_MainRow.localPosition = new Vector3(x, 0f, 0f);
        // The timer advances after the position is drawn, so the first frame shows the start
        // point. The final snap lands exactly on the target.
        m_Timer = Mathf.Min(MAXTIME, m_Timer + Time.deltaTime);
        if (m_Timer >= MAXTIME)
        {
            m_MainRow.localPosition = new Vector3(target, 0f, 0f);
            m_IsMoving = false;
        }
    }

    private void DeleteUpdate()
    {
        if (!m_IsDeleting)
        {
            return;
        }
        // Alpha runs from 1 to 0 over 0.3 s; for example, after 0.15 s it is 0.5. The timer clamps
        // and m_IsDeleting is never cleared here, so the row stays invisible.
        float x = 1f - Mathf.Clamp01(m_DeletingTimer / MAXDELETETIME);
        canvasGroup.alpha = x;
        m_DeletedGroup.blocksRaycasts = false;
        m_DeletedGroup.interactable = false;
        m_DeletedGroup.ignoreParentGroups = false;

        m_DeletingTimer = Mathf.Min(MAXDELETETIME, m_DeletingTimer + Time.deltaTime);
    }

    public void SetScroller(int id, FlightLogScroller scroller)
    {
        ID = id;
        m_ParentScroller = scroller;
        // Also renames the GameObject after the id, for example "Box : 3".
        gameObject.name = "Box : " + id;
    }

    public void ShowData(FlightActivity activity)
    {
        // Activity is stored before any field is filled. Each text field is optional and skipped
        // when unassigned.
        this.Activity = activity;
        if (m_Date != null)
        {
            m_Date.text = activity.dateTime;
        }
        if (m_Time != null)
        {
            if (string.IsNullOrEmpty(activity.dayTime))
            {
                m_Time.text = string.Empty;
            }
            else
            {
                string day = activity.dayTime;
                // Converts 24-hour text to 12-hour text: "14:05:30" becomes "14:05", then "02:05
                // pm"; "00:30" becomes "12:30 am"; "12:15" stays "12:15 pm". int.Parse throws if
                // the hour part is not a number.
                if (day.Contains(":"))
                {
                    string[] parts = day.Split(':');
                    if (parts.Length >= 3)
                    {
                        day = parts[0] + ":" + parts[1];
                    }
                    int i_colon = day.IndexOf(':');
                    string clock = day.Substring(0, i_colon);
                    int hoursInteger = int.Parse(clock);
                    string dayNight = hoursInteger < 12 ? "am" : "pm";
                    if (hoursInteger > 12)
                    {
                        hoursInteger %= 12;
                    }
                    if (hoursInteger == 0)
                    {
                        hoursInteger = 12;
                    }
                    m_Time.text = hoursInteger.ToString("D2") + day.Substring(i_colon) + " " + dayNight;
                }
                else
                {
                    m_Time.text = string.Empty;
                }
            }
        }
        if (m_FlightTime != null)
        {
            int time = (int)activity.flightTime;
            // Splits the whole part into quotient and remainder by 60; for example, 125 becomes
            // "02:05".
            string t = string.Format("{0:D2}:{1:D2}", time / 60, time % 60);
            m_FlightTime.text = t;
        }
        if (m_Altitude != null)
        {
            m_Altitude.text = activity.maxAlititude.ToString("N1") + " ft.";
        }
        if (m_Photos != null)
        {
            m_Photos.text = activity.picturesTaken.ToString();
        }
        if (m_Videos != null)
        {
            m_Videos.text = activity.videoTaken.ToString();
        }
        if (m_Location != null)
        {
            m_Location.text = activity.location;
        }
        if (m_Distance != null)
        {
            // Converts miles to feet: 0.5 gives "2,640.00 ft." (the separators follow the current
            // culture).
            float distanceFeet = activity.distance * 5280;
            m_Distance.text = distanceFeet.ToString("N2") + " ft.";
        }

        // Exactly one of the two buttons is shown, depending on whether a telemetry log exists for
        // this activity.
        bool hasTelemetryLog = FlightTelemetryLogManager.DoesHaveLogFor(Activity);
        if (m_ExportButtonGameObject) m_ExportButtonGameObject.SetActive(hasTelemetryLog);
        if (m_NothingToExportButtonGameObject) m_NothingToExportButtonGameObject.SetActive(!hasTelemetryLog);
    }

    public void StopMove()
    {
        // Ends the slide at once, leaving the row wherever it currently sits.
        m_Timer = MAXTIME;
        m_IsMoving = false;
    }

    public void MoveToCentre()
    {
        if (m_MainRow == null)
        {
            return;
        }
        m_XPosAtBeginMove = m_MainRow.localPosition.x;
        // The threshold is a quarter of the row width: with width 400, a release at -120 counts as
        // deleted, while a release at -80 slides back to zero.
        if (Mathf.Abs(m_MainRow.localPosition.x) > m_MainRow.rect.width * 0.25f)
        {
            InDeletedState = true;
            m_ParentScroller.AddToDeleteQueue(this);
        }
        m_Timer = 0f;
        m_IsMoving = true;
    }

    public void UndoDelete()
    {
        if (m_MainRow == null)
        {
            return;
        }
        // The row leaves the scroller's queue before it slides back to zero.
        m_ParentScroller.RemoveFromDeleteQueue(this);

        m_XPosAtBeginMove = m_MainRow.localPosition.x;
        InDeletedState = false;
        m_Timer = 0f;
        m_IsMoving = true;
    }

    public void BeginDeleteFadeout()
    {
        // Starts the fade; AlphaUpdate stops changing the row from the next frame on.
        m_IsDeleting = true;
        m_DeletingTimer = 0f;
    }

    public void DeleteButton()
    {
        m_ParentScroller.DeleteEntry(this);
    }

    public void HandlePointerUp(Vector2 eventPosition, Camera eventCamera)
    {
        RectTransform exportButtonRectTransform = null;
        if (m_ExportButtonGameObject && m_ExportButtonGameObject.activeInHierarchy) {
            exportButtonRectTransform = m_ExportButtonGameObject.GetComponent<RectTransform>();
        }
        // Export runs only when the export button is active and the pointer-up point lies inside
        // its rect, as seen through eventCamera.
        if (exportButtonRectTransform && RectTransformUtility.RectangleContainsScreenPoint(exportButtonRectTransform, eventPosition, eventCamera))
        {
            HandleTelemetryLogExportButtonClick();
        }
    }

    public void HandleTelemetryLogExportButtonClick()
    {
        m_ParentScroller.ExportFlightTelemetryLogForEntry(this);
    }
}
