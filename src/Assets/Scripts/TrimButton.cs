using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// These functions are attached to the virtual trim buttons. When the student presses the buton down for a certain amount of time
/// the trim will continously change for the respected trim (left/right, pitch/roll).
/// </summary>
public class TrimButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// This property identifies to the button that if it is pressed, will it send a true statement for rollTrim or pitchTrim. 
    /// Allowing the button to trigger off the correct type of trimming.
    /// </summary>
    public ControlType type;

    /// <summary>
    /// This boolean is checked when the binding flight mode change has been triggered off.
    /// </summary>
    public bool bleOverride;

    /// <summary>
    /// Objecy is used to get the type of flight mode that the drone is in. This will affect how the drone will trim.
    /// </summary>
    private Control control;
    /// <summary>
    /// This boolean is how the class know how long the button is pressed for.
    /// </summary>
    public bool isDown;
    /// <summary>
    /// Object is used to access the audio file to trigger the trim button sound effect.
    /// </summary>
    private TXAudioController audio;
    /// <summary>
    /// This is the adjust amount when the button is been triggered. 
    /// </summary>
    public float adjustment = 2f;

    /// <summary>
    /// This is a goal time before the method will be triggered off again.
    /// </summary>
    public float buttonRepeatRate = 0.15f;

    /// <summary>
    /// This is an elapsed time as soon as the player holds down the button on the screen.
    /// </summary>
    private float repeatTime;

    /// <summary>
    /// This method will search the scene to get Control and TXAudioController.
    /// </summary>
    void Start()
    {
        // Both lookups take the first match in the scene when the button starts. Update calls
        // control without a null check, so a Control must already exist.
        control = FindObjectOfType<Control>();
        audio = FindObjectOfType<TXAudioController>();
    }

    /**
     * <summary>
     * This method will trigger off when the student puts their finger down on the trim button.
     * </summary>
     * <param name="eventData">PointerEventData is used to when the user interacts with the trim button by input controls.</param>
     * 
     * <example>
     * <code>
     * public void OnPointerDown(PointerEventData eventData)
     * {
     *     if (!bleOverride)
     *     {
     *         isDown = true;
     *     }
     * }
     * </code>
     * </example>
     */
    public void OnPointerDown(PointerEventData eventData)
    {
        // While bleOverride is set, pointer events leave isDown alone. isDown is public, so other
        // code can still drive it.
        if (!bleOverride)
            isDown = true;
    }

    /**
     * <summary>
     * This method will trigger off when the student lifts their finger up on the trim button.
     * </summary>
     * <param name="eventData">PointerEventData is used to when the user interacts with the trim button by input controls.</param>
     * 
     * <example>
     * <code>
     * public void OnPointerUp(PointerEventData eventData)
     * {
     *     if (!bleOverride)
     *     {
     *          isDown = false;
     *     }
     * }
     * </code>
     * </example>
     */
    public void OnPointerUp(PointerEventData eventData)
    {
        // If bleOverride turns true while the button is held, isDown stays true and trimming keeps
        // repeating until something else clears it.
        if (!bleOverride)
            isDown = false;
    }

    /**
     * <summary>
     * This method will trigger the trim functioon if the time surpasses the goal trim rate and the isDown boolean is true.
     * </summary>
     * 
     * <example>
     * <code>
     * void Update()
     * {
     *     repeatTime -= Time.deltaTime;
     *
     *     if (isDown == true && repeatTime <= 0)
     *     {
     *         if (audio != null)
     *         {
     *             audio.gSfxBeepTrim();
     *         }
     *        control.Trim(type, adjustment);
     *         repeatTime = buttonRepeatRate;
     *     }
     * }
     * </code>
     * </example>
     */
    void Update()
    {
        //reduce our time by the fram rate
        repeatTime -= Time.deltaTime;
        //if we are holding the button and the timer has gone
        if (isDown == true && repeatTime <= 0)
        {
            // repeatTime keeps falling while the button is up, so the first trim step fires on the
            // first frame the button is held. The sound is optional, and the trim still applies
            // when no TXAudioController was found.
            if (audio != null)
            {
                audio.gSfxBeepTrim();
            }
            // Each pass applies adjustment once. Holding for 1 second at 0.15 intervals gives
            // about 7 calls, or 14 in total with adjustment 2. The timer is reset rather than
            // carried over, so at 30 fps each interval rounds up to 5 frames, about 0.167 seconds.
            control.Trim(type, adjustment);
            //reset our timer
            repeatTime = buttonRepeatRate;
        }

    }
}
