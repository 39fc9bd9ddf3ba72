using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A component to handle a specific instance of a map name button UI and
/// the undo delete popping action
/// </summary>
public class DeleteMap : MonoBehaviour
{
    /// <summary>
    /// the time limit of the undo delete popping action
    /// </summary>
    const float MAXTIME = 0.3f;

    /// <summary>
    /// the time limit of the delete action
    /// </summary>
    const float MAXDELETETIME = 0.3f;

    /// <summary>
    /// the lerp amount from the original position to the max deleted position
    /// before the alpha of the background deleted object changes
    /// </summary>
    const float BACKGROUND_LERP_VAL = 50;

    /// <summary>
    /// the distance from the original position at which the
    /// background deleted object becomes fully visible
    /// </summary>
    const float DELETED_LERP_VAL = 400;

    /// <summary>
    /// if the panel is animating back to the original position
    /// </summary>
    bool m_IsMoving = false;

    /// <summary>
    /// if the panel is animating to the deleted position
    /// and fading the object out
    /// </summary>
    bool m_IsDeleting = false;

    /// <summary>
    /// the start position to lerp from when undoing the delete action
    /// </summary>
    float m_XPosAtBeginMove;

    /// <summary>
    /// the timer for performing the undo action
    /// </summary>
    float m_Timer;

    /// <summary>
    /// the timer for performing the delete action
    /// </summary>
    float m_DeletingTimer;

    /// <summary>
    /// the map name button ui panel that this script belongs to
    /// </summary>
    [Header("Components")]
    [SerializeField]
    RectTransform m_MainRow;

    /// <summary>
    /// the main row UI panel that this script belongs to
    /// </summary>
    public RectTransform MainRow
    {
        get { return m_MainRow; }
    }

    [SerializeField]
    RectTransform m_DeletedUI;

    SaveLoadMap saveLoadMap;

    CanvasGroup m_DeletedGroup;

    /// <summary>
    /// if the object is in the pulled to the right deleted state
    /// </summary>
    public bool InDeletedState { get; private set; }

    /// <summary>
    /// if this MapName button UI panel is active or not
    /// </summary>
    public bool Active
    {
        get { return gameObject.activeInHierarchy; }
        set { gameObject.SetActive(value); }
    }

    public CanvasGroup canvasGroup { get; private set; }
    public RectTransform rectTransform { get; private set; }

    /// <summary>
    /// Awake handler
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        rectTransform = GetComponent<RectTransform>();
        m_DeletedGroup = m_DeletedUI.GetComponent<CanvasGroup>();
        saveLoadMap = FindObjectOfType<SaveLoadMap>();
    }

    /// <summary>
    /// Update handler
    /// </summary>
    void Update()
    {
        DeleteUpdate();
        AlphaUpdate();
        ResetPositionUpdate();
    }

    /// <summary>
    /// Lerp the deleted UI in as the row is pulled aside, letting it
    /// block raycasts once it is visible
    /// </summary>
    void AlphaUpdate()
    {
        if (m_IsDeleting)
        {//if this object is deleting it will override this update
            return;
        }

        float absPos = Mathf.Abs(m_MainRow.localPosition.x);

        float mainRowLerp = Mathf.Clamp01(absPos / BACKGROUND_LERP_VAL);
        float deletedRowLerp = Mathf.Clamp01(Mathf.InverseLerp(BACKGROUND_LERP_VAL, DELETED_LERP_VAL, absPos));

        //alpha control
        m_DeletedGroup.alpha = deletedRowLerp;

        bool deleted = deletedRowLerp > 0.1f;
        
        m_DeletedGroup.blocksRaycasts = deleted;
        m_DeletedGroup.interactable = deleted;
        m_DeletedGroup.ignoreParentGroups = deleted;
    }

    /// <summary>
    /// update the position of a object that is undoing a deleted pulling back, lerps via sinerp
    /// </summary>
    void ResetPositionUpdate()
    {
        if (!m_IsMoving)
        {
            return;
        }

        float lerpVal = InDeletedState ? -m_MainRow.rect.width : 0.0f;
        float x = Mathfx.Sinerp(m_XPosAtBeginMove, lerpVal, m_Timer / MAXTIME);
        m_MainRow.localPosition = new Vector3(x, 0.0f, 0.0f);
        m_Timer = Mathf.Min(MAXTIME, m_Timer + Time.deltaTime);

        if (m_Timer >= MAXTIME)
        {
            m_MainRow.localPosition = new Vector3(lerpVal, 0.0f, 0.0f);
            m_IsMoving = false;
        }
    }

    /// <summary>
    /// update the object when it is being deleted, fading out the object
    /// and blocking raycasts etc
    /// </summary>
    void DeleteUpdate()
    {
        if (!m_IsDeleting)
        {
            return;
        }

        float normalizedTimer = 1.0f - Mathf.Clamp01(m_DeletingTimer / MAXDELETETIME);
        canvasGroup.alpha = normalizedTimer;
        m_DeletedGroup.blocksRaycasts = false;
        m_DeletedGroup.interactable = false;
        m_DeletedGroup.ignoreParentGroups = false;

        m_DeletingTimer = Mathf.Min(MAXDELETETIME, m_DeletingTimer + Time.deltaTime);
    }

    /// <summary>
    /// undo the delete state
    /// </summary>
    public void UndoDelete()
    {
        if (m_MainRow == null)
        {
            return;
        }

        saveLoadMap.HandleDeleteConfirmationNoClick();
        m_XPosAtBeginMove = m_MainRow.localPosition.x;
        InDeletedState = false;

        m_Timer = 0.0f;
        m_IsMoving = true;

    }

    /// <summary>
    /// start the delete fadeout action
    /// </summary>
    public void BeginDeleteFadeout()
    {
        m_IsDeleting = true;
        m_DeletingTimer = 0.0f;
    }

    /// <summary>
    /// event from the deleted UI when the delete confirm button is clicked
    /// </summary>
    public void DeleteButton()
    {
        int index = -1;

        MapNameButtonUI mapnameButtonUI = GetComponent<MapNameButtonUI>();
        if (mapnameButtonUI)
            index = mapnameButtonUI.index;

        if (index >= 0)
        {
            saveLoadMap.HandleDeleteConfirmationClick(index);
        }
    }

    /// <summary>
    /// used to move the mapname UI panel to the center
    /// </summary>
    public void MoveToCentre()
    {
        if (m_MainRow == null)
        {
            return;
        }

        m_XPosAtBeginMove = m_MainRow.localPosition.x;

        if (Mathf.Abs(m_MainRow.localPosition.x) > m_MainRow.rect.width * 0.25f)
        {
            InDeletedState = true;
        }

        m_Timer = 0.0f;
        m_IsMoving = true;
    }
}
