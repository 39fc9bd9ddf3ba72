/*
 * Tracks one full yaw turn of the drone inside this trigger zone and, when the turn is complete,
 * fires the linked ObjectiveTrigger. Start switches that trigger off for collisions, entering the
 * zone shows the progress image and records the starting yaw target, and each Update then measures
 * progress toward start ± 360. On completion it plays a sound, tells the photo target, arms and
 * fires the trigger, then destroys itself after half a second. Separately, Update shows
 * currentObjective while the Control is within 20 units of this object and shows a 3-second
 * warning after it moves away.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ObjectiveYaw : MonoBehaviour 
{
	private float startRotation;
	/// <summary>
	/// Latest yaw target; currentProcess keeps the furthest value reached in the required
	/// direction.
	/// </summary>
	private float currentRoation;
	private float currentProcess;
	private float distance;
	private Control control;
	public bool antiClockwise;
	public bool clockwise;
	private bool isSet;
	private float lerpedProcess;
	public bool done;
	public Image processImage;
	public ObjectiveTrigger myTrigger;
	public PhotoTarget photo;
	public GameObject currentObjective;
	public GameObject warning;
	/// <summary>
	/// True while the drone is in range, so the warning starts once per departure.
	/// </summary>
	private bool inOut;
	private YawCompleteSFX yawCompleteSFX;
	public GameObject nextObjective;
	public GameObject objective1;
	public GameObject objective2;
	public bool objectiveComplete;
	public ParticleSystem particle;

	void Start () 
	{
		yawCompleteSFX = FindObjectOfType<YawCompleteSFX> ();
		control = FindObjectOfType<Control>();
		processImage.gameObject.SetActive(false);

		if (myTrigger != null) 
		{
			myTrigger.SetUsing ();
			myTrigger.enabled = false;	
		}
	}

	void Update () 
	{
		if (control != null) 
		{
			distance = Vector3.Distance (transform.position, control.transform.position);	
		}

		if (distance < 20f) 
		{
			if (currentObjective != null) 
			{
				currentObjective.SetActive (true);
				inOut = true;

				if (warning != null) 
				{
					warning.SetActive (false);
				}
			}
		}

		else if (currentObjective != null) 
		{
			currentObjective.SetActive(false);
		}

		if (inOut) 
		{
			if (distance > 20f) 
			{
				inOut = false;
				StartCoroutine (Warning ());
			}
		}

		if (!done && isSet) 
		{
			CheckYaw ();
		}
	}

	void CheckYaw() 
	{
		// Completion needs this value to move a full 360 away from its starting value.
		currentRoation = control.yawController.target;

		if (antiClockwise) 
		{
			// For example, start 90 and progress 0 give (0 - (-270)) / 360 = 0.75; the fill falls
			// to 0 as progress reaches -270.
			lerpedProcess = (currentProcess - (startRotation - 360f)) / 360f;
			processImage.fillAmount = lerpedProcess;
			processImage.fillClockwise = false;

			if (currentProcess <= startRotation - 360f) 
			{
				done = true;
				Debug.Log ("Done");

				if (yawCompleteSFX != null) 
				{
					yawCompleteSFX.YawComplete ();
				}

				if (photo != null) 
				{
					photo.ActionCompleted ();
				}

				if (myTrigger != null) 
				{
					myTrigger.enabled = true;
					myTrigger.pending = true;
					// pending must be set before this call, because DoTriggerAction acts only
					// while the trigger is pending and not done.
					myTrigger.SendMessage ("DoTriggerAction");
					objectiveComplete = true;

                    if (particle != null)
                    {
                        particle.Stop();
                        particle.Clear();
                    }

                    Invoke ("DestroyTrigger", 0.5f);
				}

				if (nextObjective != null) 
				{
					nextObjective.SetActive (true);
				}
			}

			// A ratchet: progress only ever decreases, so turning back does not undo it; because
			// it is updated after the check, completion is detected one frame later.
			if (currentProcess > currentRoation) 
			{
				currentProcess = currentRoation;
			}
		}

		if (clockwise) 
		{
			// For example, start 90 and progress 180 give (450 - 180) / 360 = 0.75 of the fill.
			lerpedProcess = (startRotation + 360f - currentProcess) / 360f;
			processImage.fillAmount = lerpedProcess;
			processImage.fillClockwise = true;

			if (currentProcess >= startRotation + 360) 
			{
				done = true;
				Debug.Log ("Done");

				if (yawCompleteSFX != null) 
				{
					yawCompleteSFX.YawComplete ();
				}

				if (photo != null) 
				{
					photo.ActionCompleted ();
				}

				if (myTrigger != null) 
				{
					myTrigger.enabled = true;
					myTrigger.pending = true;
					myTrigger.SendMessage ("DoTriggerAction");
					objectiveComplete = true;

                    if (particle != null)
                    {
                        particle.Stop();
                        particle.Clear();
                    }

                    Invoke ("DestroyTrigger", 0.5f);
				}

				if (nextObjective != null) 
				{
					nextObjective.SetActive (true);
				}
			}

			if (currentProcess < currentRoation) 
			{
				currentProcess = currentRoation;
			}
		}
	}

	void SetTarget() 
	{
		// Keeps the first start angle if entering happens again before Refresh runs.
		if (!isSet)
		{
			isSet = true;
			startRotation = control.yawController.target;
			currentProcess = startRotation;
		}
	}

	/// <summary>
	/// Called on leaving the zone, so the turn must be finished in a single visit.
	/// </summary>
	void Refresh() 
	{
		startRotation = control.yawController.target;
		currentProcess = startRotation;
		isSet = false;
		processImage.gameObject.SetActive(false);
	}

	void OnTriggerExit() 
	{
		Refresh ();

		// Leaving before completion shows objective1 again and hides objective2.
		if (objectiveComplete == false) 
		{
			if (objective1 != null) 
			{
				objective1.SetActive (true);
			}

			if (objective2 != null) 
			{
				objective2.SetActive (false);
			}
		}
	}

	void OnTriggerEnter() 
	{
		processImage.gameObject.SetActive (true);
		SetTarget ();
		objectiveComplete = false;

		if (objectiveComplete == false) 
		{
			if (objective1 != null) 
			{
				objective1.SetActive (false);
			}

			if (objective2 != null) 
			{
				objective2.SetActive (true);
			}
		}
	}

	IEnumerator Warning()
	{
		if (warning != null) 
		{
			warning.SetActive (true);
		}

		yield return new WaitForSeconds (3f);

		if (warning != null) 
		{
			warning.SetActive (false);
		}

		// Cleared again after the 3 seconds.
		inOut = false;
	}

	void DestroyTrigger()
	{
		Destroy (gameObject);
	}
}
