/*
 * A trigger volume that is one link in a chain of objectives. When a "Drone"-tagged collider
 * enters or leaves while the trigger is pending and not yet done, it marks itself done, can remove
 * its indicator and add a lap, tints a highlight image, and then arms the next trigger in the
 * chain. If there is no next trigger and the challenge is not a camera one, it records the final
 * times, lands the drone and loads the results through the loading scene. The pending and done
 * flags are shared state: the previous trigger in the chain writes them, and so does ObjectiveYaw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ObjectiveTrigger : MonoBehaviour
{
    /// <summary>
    /// Start copies this into currentLevelLapCounter, so any value set for that field in the
    /// Inspector is overwritten.
    /// </summary>
    public LevelType levelType;
    private LapCounter lapCounter;
    private Timer timer;
    private FadeInOut fade;
    public MissionObjective indicator;
    public ObjectiveTrigger nextObjective;
    public GameObject objectToDestroy;
    /// <summary>
    /// The previous trigger's DoTriggerAction, or ObjectiveYaw, sets pending to arm this trigger;
    /// done then stops a second firing while it stays armed.
    /// </summary>
    internal bool pending;
    internal bool done;
    public int unlockNextLevelNumber;
    /// <summary>
    /// SetUsing clears this, and from then on only direct calls to DoTriggerAction can fire the
    /// trigger.
    /// </summary>
    private bool isUsing = true;
    public bool destroyIndicator;
    public bool currentLevelLapCounter;
    public HighlightButtonType highlightButton;
    public Image nextHighlightImage;
    private Color highlightColour;
    /// <summary>
    /// Holds the instantiated TriggerAnimator; this trigger is parented under it, so animating it
    /// moves the trigger too.
    /// </summary>
    private GameObject go;
    public bool dontCreateAnim;
    public Animation anim;

    void Start()
    {
        if (anim != null)
        {
            // The animator wrapper is created only when this is the only ObjectiveTrigger on the
            // object, because each one would otherwise make its own wrapper and reparent the same
            // shared transform.
            ObjectiveTrigger[] myTriggers = GetComponents<ObjectiveTrigger>();

            if (myTriggers.Length == 1 && dontCreateAnim == false)
            {
                GameObject resource = Resources.Load("TriggerAnimator") as GameObject;
                go = Instantiate(resource, transform.position, Quaternion.identity);
                go.transform.position = transform.position;
                transform.parent = go.transform;
            }
        }
        
        highlightColour = new Color(0.478f, 0.756f, 0.262f, 1);
        fade = FindObjectOfType<FadeInOut>();

        // The name lookup is only an existence check, and the component is then found by type; if
        // no such object exists, lapCounter stays null.
        if (GameObject.Find("LapCounter") != null)
        {
            lapCounter = FindObjectOfType<LapCounter>();
        }

        if (GameObject.Find("Timer") != null)
        {
            timer = FindObjectOfType<Timer>();
        }

        if (levelType == LevelType.LapCounterOn)
        {
            currentLevelLapCounter = true;
        }
        else
        {
            currentLevelLapCounter = false;
        }
    }

    /// <summary>
    /// Both entering and leaving call the same action, and the done guard means only the first of
    /// them counts.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Drone" && isUsing)
        {
            DoTriggerAction();
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.tag == "Drone" && isUsing)
        {
            DoTriggerAction();
        }
    }

    void DoTriggerAction()
    {
        ResultMessenger result = FindObjectOfType<ResultMessenger>();

        // For example, with pending true and done false, entering sets done, and the later exit
        // sees done and does nothing.
        if (pending && !done)
        {
            done = true;

            if (destroyIndicator)
            {
                if (indicator != null)
                {
                    Destroy(indicator.gameObject);
                }

                // A lap is added only when destroyIndicator is also set.
                if (currentLevelLapCounter)
                {
                    lapCounter.lapCount += 1;
                }
            }

            if (nextHighlightImage != null)
            {
                nextHighlightImage.gameObject.AddComponent<DissmissHighlight>();
                nextHighlightImage.color = highlightColour;
            }

            if (indicator != null)
            {
                indicator.SetDone(done);    
            }
            

            if (nextObjective == null)
            {
                // For ChallengeType.Camera the last trigger only updates its indicator, and no
                // scene change starts here.
                if (result.type != ChallengeType.Camera) 
                {
                    fade.fadeOut = true;
                    result.AddSectionTime ();
                    result.SetFullTime ();
                    // Keeps the ResultMessenger's object alive through the scene load, so the
                    // recorded times survive it.
                    DontDestroyOnLoad (result);

                    Control control = FindObjectOfType<Control> ();

                    if (control != null) 
                    {
                        control.AutoLand ();
                    }

                    // Destroys only the Control component, not its GameObject, after the
                    // auto-landing has been requested.
                    Destroy (control);
                    // The one-second delay lets the fade that was just started run before the
                    // scene changes.
                    Invoke ("GoToResults", 1f);
                }
            }
            else
            {
                // DontRequireReceiver lets an indicator without a NextVO method pass silently, but
                // the next objective must have an indicator, because it is used two lines later.
                nextObjective.indicator.SendMessage("NextVO", SendMessageOptions.DontRequireReceiver);

                nextObjective.pending = true;
                nextObjective.done = false;
                nextObjective.indicator.EnableImage();
                result.AddSectionTime();

                // The pop-out animation plays only when both fields are set, and the wrapper is
                // created here if Start skipped it.
                if (objectToDestroy != null && anim != null)
                {
                    if (go == null)
                    {
                        GameObject resource = Resources.Load("TriggerAnimator") as GameObject;
                        go = Instantiate(resource, transform.position, Quaternion.identity);
                    }

                    go.transform.position = transform.position;
                    transform.parent = go.transform;
                    Animator animator = go.GetComponent<Animator>();
                    animator.Play("TriggerPopOutNew");
                }
            }
        }
    }

    private void GoToResults()
    {
        // The target scene name is stored in a static field before the intermediate Loading scene
        // is opened.
        LoadLevel.next = "Results";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Despite the name, this switches the trigger off for collisions, and ObjectiveYaw calls it so
    /// that the yaw turn decides completion.
    /// </summary>
    public void SetUsing()
    {
        isUsing = false;
    }

    /// <summary>
    /// Maps the enum to the Image of a named UI object; if that object is not found the current
    /// image is kept, and None clears it.
    /// </summary>
    void FindButton()
    {
        if (highlightButton == HighlightButtonType.AutoLaunch)
        {
            if (GameObject.Find("AUTOFUNCTIONBUTTON") != null)
            {
                nextHighlightImage = GameObject.Find("AUTOFUNCTIONBUTTON").GetComponent<Image>();
            } 
        }

        if (highlightButton == HighlightButtonType.ThrottleUp)
        {
            if (GameObject.Find("UpIcon") != null)
            {
                nextHighlightImage = GameObject.Find("UpIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.ThrottleDown)
        {
            if (GameObject.Find("DownIcon") != null)
            {
                nextHighlightImage = GameObject.Find("DownIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.YawLeft)
        {
            if (GameObject.Find("YawCCW") != null)
            {
                nextHighlightImage = GameObject.Find("YawCCW").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.YawRight)
        {
            if (GameObject.Find("YawCW") != null)
            {
                nextHighlightImage = GameObject.Find("YawCW").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.PitchForward)
        {
            if (GameObject.Find("ForwardIcon") != null)
            {
                nextHighlightImage = GameObject.Find("ForwardIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.PitchBack)
        {
            if (GameObject.Find("BackIcon") != null)
            {
                nextHighlightImage = GameObject.Find("BackIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.RollRight)
        {
            if (GameObject.Find("RightIcon") != null)
            {
                nextHighlightImage = GameObject.Find("RightIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.RollLeft)
        {
            if (GameObject.Find("LeftIcon") != null)
            {
                nextHighlightImage = GameObject.Find("LeftIcon").GetComponent<Image>();
            }
        }

        if (highlightButton == HighlightButtonType.None)
        {
            nextHighlightImage = null;
        }
    }
}
