/*
 * Drives one photo or video target. Each frame, UpdateFocus yaws the target toward the Control
 * object, keeps its canvas on it, and casts a ray along the "FirstPersonCamera" view to see
 * whether the canvas's "PhotoBit" child is centred. When it is, this target becomes the
 * PhotoController's target. Capture either finishes the indicator at once or starts a 5-second
 * recording that accrues time only while the target is seen. PhotoTaken with a score over 30
 * retires this target and enables the next one. Separate logic shows the objective within 20 units
 * and flashes a warning on leaving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhotoTarget : MonoBehaviour
{

    /// <summary>
    /// Selects which of Capture's three branches runs.
    /// </summary>
    public PhotoType photoType;

    //the point the canvas will face
    Transform target;

    public bool look = true;

    public GameObject photoCanvas;
    /// <summary>
    /// Written by UpdateRay, and only while "FirstPersonCamera" exists. Update compares it against
    /// 20 to show or hide the objective.
    /// </summary>
    public float distanceFromObject;

    /// <summary>
    /// Stays null without a photoCanvas. Because a ray hit always has a GameObject, canBeSeen then
    /// remains false.
    /// </summary>
    GameObject photoCollider;

    public bool canBeSeen;
    public bool inRange;

    PhotoController photo;

    public MissionObjective indicator;
    public MissionObjective nextInidcator;

    public bool isRecording;
    float recTime = 0;

    float percentTimer;
    /// <summary>
    /// Equals percentTimer / 5 × 100, so being seen for 2.5 s of the 5 s recording gives 50.
    /// </summary>
    public float percentRecorded;

    public GameObject currentObjective;
    /// <summary>
    /// Set on coming within 20 units, so leaving starts a single Warning coroutine instead of one
    /// per frame.
    /// </summary>
    bool inOut;
    public GameObject warning;

    public bool lastChallenge;

    public float photoRange = 30;

    public string outOfRange = "OUT OF RANGE!";
    public string defaultString;
    public string flyBackString;

    /// <summary>
    /// The red out-of-range text appears only after the target has been in range at least once.
    /// </summary>
    bool beenInRange;

    float timeOutTimer = 0;

    public PhotoTarget nextPhotoTarget;

    EndPhotoVideo endPhotoVideo;

    void Start()
    {
        photo = FindObjectOfType<PhotoController>();

        endPhotoVideo = FindObjectOfType<EndPhotoVideo>();

        if(photoCanvas != null)
        {
            photoCollider = photoCanvas.transform.Find("PhotoBit").gameObject;
        }
        
        if (indicator != null)
        {
            indicator.text.color = Color.white;
            indicator.text.text = flyBackString;
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateFocus();

        if (isRecording)
        {
            UpdateRecording();
        }

        if(currentObjective != null)
        {
            if(distanceFromObject < 20)
            {
                currentObjective.SetActive(true);
                inOut = true;

                if (warning != null)
                {
                    warning.SetActive(false);
                }
            }
            else
            {
                currentObjective.SetActive(false);
            }

            if(inOut && distanceFromObject > 20)
            {
                inOut = false;
                StartCoroutine(Warning());
            }
        }

        // Only a target with no successor lets the player land to end.
        if(endPhotoVideo != null && nextPhotoTarget == null)
        {
            endPhotoVideo.canLandToEnd = true;
        }
    }

    /// <summary>
    /// Starts the photo or video process
    /// </summary>
    public void Capture()
    {
        if(photoType == PhotoType.Photo)
        {
            CapturePhoto();
        }

        if(photoType == PhotoType.VideoStatic)
        {
            CaptureVideoStatic();
        }

        if (photoType == PhotoType.VideoFocus)
        {
            CaptureVideoKeepInFrame();
        }
    }

    /// <summary>
    /// Updates the photo indicator
    /// </summary>
    void CapturePhoto()
    {
        // A photo completes as soon as it is captured; video types complete in UpdateRecording
        // instead.
        indicator.SetDone(true);
    }

    /// <summary>
    /// Sets the video record to true
    /// </summary>
    void CaptureVideoStatic()
    {
        isRecording = true;
    }

    /// <summary>
    /// Sets recording to true
    /// </summary>
    void CaptureVideoKeepInFrame()
    {
        isRecording = true;
    }

    /// <summary>
    /// Updates the focus of the photo canvas
    /// </summary>
    void UpdateFocus()
    {

        target = FindObjectOfType<Control>().transform;

        Vector3 relativePos = target.position - transform.position;
        // Flattening the offset limits the turn to yaw, so the canvas stays upright.
        relativePos.y = 0;

        Quaternion rot = Quaternion.LookRotation(relativePos);

        if (look)
        {
            // Eases toward the Control object at a rate of deltaTime × 10 instead of snapping.
            transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * 10);
        }

        if (photoCanvas != null)
        {
            photoCanvas.transform.position = transform.position;
            photoCanvas.transform.rotation = transform.rotation;  
        }

        // Without the camera, canBeSeen and distanceFromObject keep their last values.
        if (GameObject.Find("FirstPersonCamera") != null)
        {
            UpdateRay();
        }
    }

    /// <summary>
    /// Update the ray cast to see if theed is seeing the target,
    /// and updates the indicator distance
    /// </summary>
    void UpdateRay()
    {
        Ray ray = new Ray(GameObject.Find("FirstPersonCamera").transform.position, GameObject.Find("FirstPersonCamera").transform.forward);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            if (hit.collider.gameObject == photoCollider)
            {
                canBeSeen = true;
            }
            else
            {
                canBeSeen = false;
            }
        }
        else
        {
            canBeSeen = false;
        }

        // Claims PhotoController's target while centred; nothing here clears it when the view
        // moves off.
        if (canBeSeen)
        {
            photo.target = this;
        }

        distanceFromObject = Vector3.Distance(GameObject.Find("FirstPersonCamera").transform.position, transform.position);

        if (distanceFromObject < photoRange)
        {
            inRange = true;
            beenInRange = true;
            if (indicator != null)
            {
                indicator.text.color = Color.white;
                indicator.text.text = defaultString;
            }
        }
        else
        {
            if (indicator != null && beenInRange)
            {
                indicator.text.color = Color.red;
                indicator.text.text = outOfRange;
                // After 3 s of continuous out-of-range time, the text reverts to flyBackString,
                // and clearing beenInRange stops the red warning until the next visit.
                timeOutTimer += 1 * Time.deltaTime;

                if (timeOutTimer > 3)
                {
                    timeOutTimer = 0;
                    beenInRange = false;

                    if(indicator != null)
                    {
                        indicator.text.color = Color.white;
                        indicator.text.text = flyBackString;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Recording the video, and goes through percent recording and timer
    /// </summary>
    void UpdateRecording()
    {
        // recTime always advances, but percentTimer advances only while the target is seen, so
        // percentRecorded reflects on-target time.
        recTime += 1 * Time.deltaTime;

        if (canBeSeen)
        {
            percentTimer += 1 * Time.deltaTime;
            percentRecorded = percentTimer / 5 * 100;
        }

        if(recTime >= 5)
        {
            isRecording = false;
            // VideoFocus only resets its timers, leaving percentRecorded at its final value.
            if (photoType == PhotoType.VideoStatic)
            {
                FinishedVideoStatic();
            }
            else
            {
                recTime = 0;
                percentTimer = 0;
            }
        }
    }

    /// <summary>
    /// Resets stuffu
    /// </summary>
    void FinishedVideoStatic()
    {
        recTime = 0;
        percentTimer = 0;
        indicator.SetDone(true);
    }

    /// <summary>
    /// Set done status to true
    /// </summary>
    public void ActionCompleted()
    {
        indicator.SetDone(true);
    }

    /// <summary>
    /// Activates the around the corner warning
    /// </summary>
    /// <returns></returns>
    IEnumerator Warning()
    {
        if (warning != null)
        {
            warning.SetActive(true);
        }

        // The warning stays up for 3 s.
        yield return new WaitForSeconds(3);

        if (warning != null)
        {
            warning.SetActive(false);
        }

        inOut = false;
    }

    /// <summary>
    /// Updates all the current scripts based on the input.
    /// Also activates the next indicator/target
    /// </summary>
    /// <param name="i"></param>
    public void PhotoTaken(float i)
    {
        // The score must exceed 30: 31 passes and 30 does not.
        if(i > 30)
        {
            if(indicator != null)
            {
                Destroy(indicator.gameObject);
            }
            photoCanvas.SetActive(false);
            

            if(nextPhotoTarget != null)
            {
                // Enabling the next target runs its OnEnable, which shows that target's canvas.
                nextPhotoTarget.enabled = true;
            }

            if(nextInidcator != null)
            {
                nextInidcator.EnableImage();
            }
            
            if(lastChallenge)
            {
                // On the last challenge, every PhotoTarget found has its canvas shown and is
                // flagged lastChallenge.
                PhotoTarget[] targets = FindObjectsOfType<PhotoTarget>();

                foreach(var target in targets)
                {
                    target.photoCanvas.SetActive(true);
                    target.lastChallenge = true;
                }
            }
        }
    }

    void OnEnable()
    {
        photoCanvas.SetActive(true);
    }
}
