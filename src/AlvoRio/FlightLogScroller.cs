/*
 * Shows the saved flight activities as one instantiated row each in a vertical scroll view, with
 * header texts holding totals summed over the list, and lets the user swipe a row left to delete
 * it. The pointer handlers wait until a press has moved 20 pixels. A leftward, mostly horizontal
 * move drags a single row with scrolling off; any other move scrolls. Rows marked deleted go into
 * a queue. Update runs that queue's wait timer, calls Delete on the oldest entry, and then
 * animates the rows below it up into the gap. Delete removes the activity from the shared static
 * list, deletes its telemetry log file and saves the list. Rows stay in m_Entries and are only
 * flagged inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.IO;

public class FlightLogScroller : MonoBehaviour
{
    /// <summary>
    /// Seconds taken by the rows below a deleted row to slide up by its height.
    /// </summary>
    private const float DELETE_MOVE_TIME = 0.5f;
    /// <summary>
    /// Seconds after the last ScrollerMoved call during which vertical scrolling stays enabled,
    /// once no pointer is down.
    /// </summary>
    private const float SCROLL_TIME_MAX = 0.1f;
    /// <summary>
    /// Screen-space distance a press must travel before it is classed as a row swipe or a scroll.
    /// </summary>
    private const float DRAG_THRESHHOLD = 20f;

    /// <summary>
    /// Shared list that Load replaces and Delete and AddDebugFlights change; Save writes it out.
    /// </summary>
    public static List<FlightActivity> FlightActivities = new List<FlightActivity>();
    private static bool m_IsReversed = false;

    [Header("Configureables")]
    [SerializeField] private bool DoNotAutoDelete;
    /// <summary>
    /// Seconds the delete queue must stay unchanged before its head is deleted. OnValidate clamps
    /// it to zero or more.
    /// </summary>
    [SerializeField] private float m_WaitForDeleteMaxTime = 3f;

    [Header("Prefabs")]
    [SerializeField] private GameObject m_Prefab;

    [Header("Scene Components")]
    [SerializeField] private ScrollRect m_ScrollRect;
    [SerializeField] private CanvasGroup m_NullMessage;

    [Header("Headers")]
    [SerializeField] private Text m_FlightsMade;
    [SerializeField] private Text m_Airtime;
    [SerializeField] private Text m_Distance;
    [SerializeField] private Text m_MaxAltitude;
    [SerializeField] private Text m_PhotosTaken;
    [SerializeField] private Text m_VideosTaken;

    [Header("Dialogues")]
    [SerializeField] private GameObject m_ExportProcessGameObject;
    [SerializeField] private GameObject m_ExportingIndicatorGameObject;
    [SerializeField] private GameObject m_ExportedIndicatorGameObject;

    private VerticalLayoutGroup m_VerticalGroup;
    private RectTransform m_GridRect;
    private ContentSizeFitter m_Fitter;
    /// <summary>
    /// First-in, first-out queue of rows waiting for the timed delete. The entry at index 0 is
    /// deleted first.
    /// </summary>
    private List<FlightLogEntryUI> m_DeletedQueue = new List<FlightLogEntryUI>();
    private FlightLogEntryUI[] m_Entries;
    /// <summary>
    /// Index into m_Entries of the row being swiped, or -1 when the current press is not a swipe.
    /// </summary>
    private int m_SelectedEntry = -1;
    private bool m_IsDragging, m_DragThresholdMet;
    private float[] m_CanvasOriginalXPos;
    /// <summary>
    /// Index of the row whose removal animation is running, or -1 when idle. IsDeleting is derived
    /// from it.
    /// </summary>
    private int m_DeletingAt = -1;
    private Vector2 m_DragStart;
    /// <summary>
    /// Pointer position in the swiped row's local space when the swipe was recognised. Subtracting
    /// it keeps the row from jumping to the finger.
    /// </summary>
    private Vector2 m_LocalDiff;
    private float m_DeletingTimer; 
    private float m_NullAlphaVelocity;
    private float m_WaitForDeleteTimer;
    private float m_ScrollTimer;
    private bool IsDeleting { get { return 0 <= m_DeletingAt && m_DeletingAt < m_Entries.Length; } }

    private void OnValidate()
    {
        m_WaitForDeleteMaxTime = Mathf.Max(0f, m_WaitForDeleteMaxTime);
    }
    /// <summary>
    /// Ignored while a removal animation runs. Otherwise it records the start point and resets
    /// classification for the new press.
    /// </summary>
    public void OnPointerDown(BaseEventData baseData)
    {
        Debug.Log("pointer down!" + IsDeleting);
        if (IsDeleting)
        {
            return;
        }
        PointerEventData data = (PointerEventData)baseData;

        m_DragStart = data.position;
        m_DragThresholdMet = false;
        m_IsDragging = true;
    }

    public void OnDrag(BaseEventData baseData)
    {
        PointerEventData data = (PointerEventData)baseData;

        if (IsDeleting)
        {
            return;
        }
        if (m_SelectedEntry != -1)
        {
            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Entries[m_SelectedEntry].rectTransform, data.position, data.pressEventCamera, out localPoint))
            {
                // Mathf.Min keeps the row at or left of its resting x. Example: grabbed at local x
                // 100; pointer at 40 gives -60, pointer at 130 gives 0.
                m_Entries[m_SelectedEntry].MainRow.localPosition = new Vector3(Mathf.Min(0f, localPoint.x - m_LocalDiff.x), m_Entries[m_SelectedEntry].MainRow.localPosition.y, 0f);
            }
        }
        else if (!m_DragThresholdMet)
        {
            Vector2 diff = data.position - m_DragStart;
            // Example: diff (-25, 5) has magnitude about 25.5, with |x| > |y| and x < 0, so it
            // becomes a row swipe. Diff (3, -22) becomes a scroll.
            if (diff.magnitude >= DRAG_THRESHHOLD)
            {
                float x = Mathf.Abs(diff.x);
                float y = Mathf.Abs(diff.y);
                if (x > y && diff.x < 0f)
                {
                    int targetEntry = FindCanvas(data.position, data.pressEventCamera);
                    // A row already in the deleted state cannot be swiped again, so the gesture
                    // falls back to scrolling.
                    if (targetEntry != -1 && !m_Entries[targetEntry].InDeletedState)
                    {
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Entries[targetEntry].rectTransform, data.position, data.pressEventCamera, out m_LocalDiff);
                        m_SelectedEntry = targetEntry;
                        EnableScroll(false);
                    }
                    else
                    {
                        EnableScroll(true);
                    }
                }
                else
                {
                    EnableScroll(true);
                }
                // Set whatever the outcome, so each press is classified once.
                m_DragThresholdMet = true;
            }
        }
    }

    /// <summary>
    /// With no swipe, the release goes to the row under the pointer as a tap. After a swipe, the
    /// swiped row is told to MoveToCentre. Both branches then clear the press state.
    /// </summary>
    public void OnPointerUp(BaseEventData baseData)
    {
        Debug.Log("pointer up!" + IsDeleting);
        PointerEventData data = (PointerEventData)baseData;
        if (IsDeleting)
        {
            m_SelectedEntry = -1;
            m_DragThresholdMet = false;
            m_IsDragging = false;
            return;
        }
        if (m_SelectedEntry == -1)
        {
            int foundCanvas = FindCanvas(data.position, data.pressEventCamera);
            if (foundCanvas != -1)
            {
                m_Entries[foundCanvas].HandlePointerUp(data.position, data.pressEventCamera);
            }
        }
        else
        {
            m_Entries[m_SelectedEntry].MoveToCentre();
        }
        m_SelectedEntry = -1;
        m_DragThresholdMet = false;
        m_IsDragging = false;
    }

    /// <summary>
    /// Returns the index of the first active row whose rectangle contains the screen point, or -1.
    /// Rows flagged inactive are skipped.
    /// </summary>
    private int FindCanvas(Vector2 pos, Camera cam)
    {
        for (int i = 0; i < m_Entries.Length; i++)
        {
            if (!m_Entries[i].Active)
            {
                continue;
            }
            if (RectTransformUtility.RectangleContainsScreenPoint(m_Entries[i].rectTransform, pos, cam))
            {
                return i;
            }
        }
        return -1;
    }

    private void EnableScroll(bool enable)
    {
        if (enable)
        {
            m_ScrollRect.vertical = true;
        }
        else
        {
            m_ScrollRect.vertical = false;
        }
    }

    /// <summary>
    /// Out-of-range indices do nothing. The layout group and fitter are switched off so
    /// DeleteUpdate can place rows by hand, and DeleteUpdate switches them back on when the
    /// animation ends.
    /// </summary>
    private void Delete(int d)
    {
        
        if (0 <= d && d < m_Entries.Length)
        {
            m_VerticalGroup.enabled = false;
            m_Fitter.enabled = false;
            m_DeletingTimer = 0f;
            m_DeletingAt = d;
            m_Entries[d].BeginDeleteFadeout();

            
            FlightActivity a = m_Entries[d].Activity;
            string logPath = FlightTelemetryLogManager.GetLogPathFor(a);
            // A failed file delete is only logged. The activity is still removed from the list and
            // the list is saved.
            try
            {
                if (logPath != null) { File.Delete(logPath); }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            // Only the list shrinks; m_Entries keeps the row, so list and array indices no longer
            // match after this.
            FlightActivities.Remove(a);
            
            Save();
            
        }
    }

    /// <summary>
    /// The m_Entries found here is replaced by DisplayUI during Start.
    /// </summary>
    private void Awake()
    {
        m_VerticalGroup = GetComponentInChildren<VerticalLayoutGroup>();
        m_Fitter = m_VerticalGroup.GetComponent<ContentSizeFitter>();
        m_GridRect = m_VerticalGroup.GetComponent<RectTransform>();

        m_Entries = GetComponentsInChildren<FlightLogEntryUI>();
        if (m_ScrollRect == null)
        {
            m_ScrollRect = GetComponent<ScrollRect>();
        }
    }

    private void Start()
    {
        m_ScrollRect.enabled = true;
        // Vertical scrolling starts off; OnDrag and ScrollerMoved turn it on when needed.
        m_ScrollRect.vertical = false;
        m_ScrollRect.horizontal = false;
        Load();
        DisplayUI();
    }

    private void Save()
    {
        FlightActivityController.SaveList(FlightActivities);
    }

    private void Load()
    {
        FlightActivities = FlightActivityController.LoadedList();
    }

    /// <summary>
    /// Builds one row per activity in list order, giving each row its index and a back-reference,
    /// and fills the headers. Example: a total flight time of 3725.9 truncates to 3725 and shows as
    /// "62:05".
    /// </summary>
    private void DisplayUI()
    {
        // Alpha is set directly here, so there is no fade when the scene opens.
        m_NullMessage.alpha = FlightActivities.Count == 0 ? 1 : 0;
        m_Entries = new FlightLogEntryUI[FlightActivities.Count];
        int count = FlightActivities.Count;
        float totalFlightTime = 0f;
        float maxAltitude = 0f;
        int totalPhotos = 0, totalVideos = 0;
        float totalDist = 0f;

        for (int i = 0; i < FlightActivities.Count; i++)
        {
            GameObject go = Instantiate(m_Prefab, m_VerticalGroup.transform);
            m_Entries[i] = go.GetComponent<FlightLogEntryUI>();
            m_Entries[i].SetScroller(i, this);
            m_Entries[i].ShowData(FlightActivities[i]);
            totalFlightTime += FlightActivities[i].flightTime;
            maxAltitude = Mathf.Max(maxAltitude, FlightActivities[i].maxAlititude);
            totalPhotos += FlightActivities[i].picturesTaken;
            totalVideos += FlightActivities[i].videoTaken;
            totalDist += FlightActivities[i].distance;
        }
        m_FlightsMade.text = count.ToString();
        int totalOut = (int)totalFlightTime;
        string allFlight = string.Format("{0:D2}:{1:D2}", totalOut / 60, totalOut % 60);
        m_Airtime.text = allFlight;
        m_MaxAltitude.text = maxAltitude.ToString("N1") + " ft.";
        m_PhotosTaken.text = totalPhotos.ToString();
        m_VideosTaken.text = totalVideos.ToString();
        if (m_Distance != null)
        {
            m_Distance.text = totalDist.ToString("N2") + " mi";
        }
    }

    /// <summary>
    /// Same totals as DisplayUI without rebuilding rows. It runs after a delete so the headers
    /// reflect the shorter list.
    /// </summary>
    private void UpdateTotals()
    {
        int count = FlightActivities.Count;
        float totalFlightTime = 0f;
        float maxAltitude = 0f;
        int totalPhotos = 0, totalVideos = 0;
        float totalDist = 0f;

        for (int i = 0; i < FlightActivities.Count; i++)
        {
            totalFlightTime += FlightActivities[i].flightTime;
            maxAltitude = Mathf.Max(maxAltitude, FlightActivities[i].maxAlititude);
            totalPhotos += FlightActivities[i].picturesTaken;
            totalVideos += FlightActivities[i].videoTaken;
            totalDist += FlightActivities[i].distance;
        }
        m_FlightsMade.text = count.ToString();
        int totalOut = (int)totalFlightTime;
        string allFlight = string.Format("{0:D2}:{1:D2}", totalOut / 60, totalOut % 60);
        m_Airtime.text = allFlight;
        m_MaxAltitude.text = maxAltitude.ToString("N1") + " ft.";
        m_PhotosTaken.text = totalPhotos.ToString();
        m_VideosTaken.text = totalVideos.ToString();
        if (m_Distance != null)
        {
            m_Distance.text = totalDist.ToString("N2") + " mi";
        }
    }

    /// <summary>
    /// DeleteUpdate runs before DeleteTimerUpdate, so a removal started by the timer begins moving
    /// rows on the next frame.
    /// </summary>
    private void Update()
    {
        ScrollUpdate();
        DeleteUpdate();
        DeleteTimerUpdate();
        NullMessageAlphaUpdate();
        ExportingUpdate();
    }

    /// <summary>
    /// y sums the heights of active rows, including the row being removed, which stays active until
    /// the end. Each later row eases from its current slot to one slot higher. Example: rows 100
    /// high, pivot y 0.5, deleting index 1. Row 2 gets y = 300, off = 50, cur = 250, prev = 150, so
    /// its local y goes from -250 to -150.
    /// </summary>
    private void DeleteUpdate()
    {
        if (m_DeletingAt < 0 || m_Entries.Length <= m_DeletingAt)
        {
            return;
        }
        float y = 0f;
        float dHeight = m_Entries[m_DeletingAt].rectTransform.sizeDelta.y;
        for (int i = 0; i < m_Entries.Length; i++)
        {
            if (!m_Entries[i].Active)
            {
                continue;
            }
            float h = m_Entries[i].rectTransform.sizeDelta.y;
            y += h;
            if (i <= m_DeletingAt)
            {
                continue;
            }
            // Move to new positions
            float off = Mathf.Lerp(0f, h, m_Entries[i].rectTransform.pivot.y);
            float cur = y + off - h;
            float prev = y + off - h - dHeight;
            m_Entries[i].rectTransform.localPosition = new Vector3(
                0f,
                Mathfx.Hermite(-cur, -prev, m_DeletingTimer / DELETE_MOVE_TIME),
                0f);
        }
        // The timer is clamped to DELETE_MOVE_TIME. Reaching it flags the row inactive, restores
        // automatic layout and ends the removal.
        m_DeletingTimer = Mathf.Min(DELETE_MOVE_TIME, m_DeletingTimer + Time.deltaTime);
        if (m_DeletingTimer >= DELETE_MOVE_TIME)
        {
            m_Entries[m_DeletingAt].Active = false;
            m_VerticalGroup.enabled = true;
            m_Fitter.enabled = true;
            m_DeletingAt = -1;
            
        }
    }

    /// <summary>
    /// Does nothing while a removal animates, while the queue is empty, or when DoNotAutoDelete is
    /// set.
    /// </summary>
    private void DeleteTimerUpdate()
    {
        if (IsDeleting)
        {
            return;
        }
        if (m_DeletedQueue.Count == 0)
        {
            return;
        }
        if (DoNotAutoDelete)
        {
            return;
        }
        m_WaitForDeleteTimer = Mathf.Min(m_WaitForDeleteMaxTime, m_WaitForDeleteTimer + Time.deltaTime);
        if (m_WaitForDeleteTimer >= m_WaitForDeleteMaxTime)
        {
            // The head is dequeued even if it is no longer in m_Entries.
            FlightLogEntryUI deleteMe = m_DeletedQueue[0];
            for (int i = 0; i < m_Entries.Length; i++)
            {
                if (m_Entries[i] == deleteMe)
                {
                    Delete(i);
                    UpdateTotals();
                    break;
                }
            }
            m_DeletedQueue.RemoveAt(0);
        }
        // The timer resets only when the queue is empty. Otherwise it stays at the maximum, so the
        // next queued row is deleted as soon as the current animation finishes.
        if (m_DeletedQueue.Count == 0)
        {
            m_WaitForDeleteTimer = 0f;
        }
    }


    /// <summary>
    /// Eases toward 1 when the list is empty and 0 otherwise, over about 0.3 seconds. Below 0.01
    /// the object is deactivated.
    /// </summary>
    private void NullMessageAlphaUpdate()
    {
        m_NullMessage.alpha = Mathf.SmoothDamp(m_NullMessage.alpha, FlightActivities.Count == 0 ? 1 : 0, ref m_NullAlphaVelocity, 0.3f);
        m_NullMessage.gameObject.SetActive(m_NullMessage.alpha > 0.01f);
    }

    /// <summary>
    /// Counts up from the last ScrollerMoved call only while no pointer is down, then disables
    /// vertical scrolling.
    /// </summary>
    private void ScrollUpdate()
    {
        if (m_IsDragging)
        {
            return; // do not touch while user is dragging
        }
        if (m_ScrollTimer >= SCROLL_TIME_MAX)
        {
            return;
        }
        m_ScrollTimer = Mathf.Min(SCROLL_TIME_MAX, m_ScrollTimer + Time.deltaTime);
        if (m_ScrollTimer >= SCROLL_TIME_MAX)
        {
            m_ScrollRect.vertical = false;
        }
    }

    /// <summary>
    /// Eases the grid height from cellHeight times the row count down to one cell less, driven by
    /// the removal timer.
    /// </summary>
    private void ChangeGridSize(float cellHeight)
    {
        float n = cellHeight * m_Entries.Length;
        float g = n - cellHeight;
        float x = Mathfx.Sinerp(n, g, m_DeletingTimer / DELETE_MOVE_TIME);
        m_GridRect.sizeDelta = new Vector2(m_GridRect.sizeDelta.x, x);
    }

    /// <summary>
    /// First active row from the top, or null if every row is inactive.
    /// </summary>
    private FlightLogEntryUI GetTopNonDeletedEntry()
    {
        for (int i = 0; i < m_Entries.Length; i++)
        {
            if (!m_Entries[i].Active)
            {
                continue;
            }
            return m_Entries[i];
        }
        return null;
    }

    private FlightLogEntryUI GetBottomNonDeletedEntry()
    {
        for (int i = m_Entries.Length - 1; i >= 0; i--)
        {
            if (!m_Entries[i].Active)
            {
                continue;
            }
            return m_Entries[i];
        }
        return null;
    }

    /// <summary>
    /// Every addition restarts the wait, postponing deletion of the whole queue. The same row can
    /// be added more than once.
    /// </summary>
    public void AddToDeleteQueue(FlightLogEntryUI entry)
    {
        m_DeletedQueue.Add(entry);
        m_WaitForDeleteTimer = 0f;
    }

    /// <summary>
    /// Removes one occurrence and restarts the wait.
    /// </summary>
    public void RemoveFromDeleteQueue(FlightLogEntryUI entry)
    {
        m_DeletedQueue.Remove(entry);
        m_WaitForDeleteTimer = 0f;
    }

    /// <summary>
    /// Deletes at once, skipping the wait, and drops the row from the queue if it is there.
    /// </summary>
    public void DeleteEntry(FlightLogEntryUI entry)
    {
        for (int i = 0; i < m_Entries.Length; i++)
        {
            if (m_Entries[i] == entry)
            {
                Delete(i);
                if (m_DeletedQueue.Contains(entry))
                {
                    m_DeletedQueue.Remove(entry);
                }
                UpdateTotals();
                return;
            }
        }
    }

    /// <summary>
    /// Calls UndoDelete only on rows reporting InDeletedState.
    /// </summary>
    public void UndoAllButton()
    {
        for (int i = 0; i < m_Entries.Length; i++)
        {
            if (m_Entries[i].InDeletedState)
            {
                m_Entries[i].UndoDelete();
            }
        }
    }

    /// <summary>
    /// The movement argument is ignored. Resetting the timer keeps vertical scrolling enabled for
    /// another SCROLL_TIME_MAX.
    /// </summary>
    public void ScrollerMoved(Vector2 movement)
    {
        m_ScrollTimer = 0f;
    }

    /// <summary>
    /// Appends num activities with random stats, saves, reloads, destroys all current rows and
    /// rebuilds them from the reloaded list.
    /// </summary>
    public void AddDebugFlights(int num)
    {
        for (int j = 0; j < num; j++)
        {
            FlightActivity a = new FlightActivity();
            a.dateTime = DateTime.Now.ToString("MM/dd/yyyy");
            a.dayTime = DateTime.Now.ToString("HH:mm:ss");
            a.lat = 51.374966f;
            a.lon = -0.09104f;
            a.location = "London";
            a.picturesTaken = UnityEngine.Random.Range(0, 50);
            a.videoTaken = UnityEngine.Random.Range(0, 10);
            a.flightTime = UnityEngine.Random.Range(5f, 300f);
            a.distance = UnityEngine.Random.Range(1f, 100f);
            a.maxAlititude = UnityEngine.Random.Range(1f, 30f);
            FlightActivities.Add(a);
        }
        Save();
        Load();
        foreach (FlightLogEntryUI entry in m_Entries)
        {
            Destroy(entry.gameObject);
        }
        DisplayUI();
    }



    public void ExportFlightTelemetryLogForEntry(FlightLogEntryUI entry)
    {
        FlightActivity a = entry.Activity;
        string path = FlightTelemetryLogManager.GetLogPathFor(a);
        string fileName = string.Format("{0}-{1}.txt", Translator.Translate("TXT_LogFileName"), a.uid);
        string directoryName = string.Format("AlvoRio_{0}", Translator.Translate("TXT_LogsDirectoryName"));
        Debug.Log("ExportFlightTelemetryLogForEntry " + a.uid + " " + directoryName + " " + fileName);
        // The progress objects appear only when ExportFile returns true. ExportingUpdate hides
        // them later.
        bool success = MediaExporter.ExportFile(path, directoryName, MediaExporter.EMedium.Document, fileName);
        if (success)
        {
            m_ExportProcessGameObject.SetActive(true);
            m_ExportingIndicatorGameObject.SetActive(true);
            isShowingExportingIndicator = true;
        }
    }

    private bool isShowingExportingIndicator;

    /// <summary>
    /// Fires once, when the export has stopped. It swaps the exporting indicator for the exported
    /// one and passes the method that hides both to Invoke with 3f.
    /// </summary>
    private void ExportingUpdate()
    {
        if (isShowingExportingIndicator && !MediaExporter.isExporting)
        {
            m_ExportingIndicatorGameObject.SetActive(false);
            isShowingExportingIndicator = false;
            m_ExportedIndicatorGameObject.SetActive(true);
            this.Invoke(DectivateExportedIndicatorGameObject, 3f);
        }
    }

    private void DectivateExportedIndicatorGameObject()
    {
        m_ExportedIndicatorGameObject.SetActive(false);
        m_ExportProcessGameObject.SetActive(false);
    }
}
