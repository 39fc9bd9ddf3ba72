/*
 * Counts how long any collider stays inside this trigger volume and, once that reaches maxTime,
 * fires the linked ObjectiveTrigger a single time. While counting it shows elapsed whole seconds
 * against maxTime and swaps the listed renderers to the active material. Leaving resets the count
 * and restores the idle material. After completion the stopCounting latch stops Update from
 * counting again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveHoldTrigger : MonoBehaviour {

	public Text text;
	public GameObject holdTimer;
	public ObjectiveTrigger myTrigger;
	public GameObject objectToDestroy;
	private float timer;
	private bool inTrigger;
	public float maxTime;
	private bool stopCounting;
	private YawCompleteSFX yawCompleteSFX;
	private ObjectiveHoldSFX objHoldSFX;
	public GameObject triggerAudio;
    /// <summary>
    /// material needs at least two entries: index 0 is idle and index 1 is occupied.
    /// </summary>
    public Renderer[] rend;
    public Material[] material;
    public ParticleSystem particle;

	void Start()
	{
		objHoldSFX = FindObjectOfType<ObjectiveHoldSFX> ();
		yawCompleteSFX = FindObjectOfType<YawCompleteSFX> ();
		myTrigger.SetUsing ();
		// The trigger stays disabled until the hold completes, and is enabled just before
		// DoTriggerAction is sent.
		myTrigger.enabled = false;
	}

	void OnTriggerEnter (Collider collider)
	{
		inTrigger = true;

        foreach(Renderer r in rend)
        {
            r.material = material[1];
        }
	}

	void OnTriggerExit (Collider collider)
	{
		inTrigger = false;
		// Resetting on exit means the hold must be unbroken, since a partial stay keeps no
		// progress.
		timer = 0f;
        holdTimer.SetActive(false);

        foreach (Renderer r in rend)
        {
            r.material = material[0];
        }
    }

	void Update()
	{
		if (!stopCounting) 
		{
			DoTimer ();
		}
	}

	void DoTimer()
	{
		if (inTrigger) 
		{
			timer += 1f * Time.deltaTime;
			holdTimer.SetActive (true);
			// For example, timer 2.7 with maxTime 5 shows "2 / 5".
			text.text = Mathf.FloorToInt(timer).ToString() + " / " + maxTime;

			if(timer >= maxTime)
			{
				if (triggerAudio != null) 
				{
					triggerAudio.SetActive (true);
				}

				if (objHoldSFX != null) 
				{
					objHoldSFX.keepPlaying = false;
				}

				stopCounting = true;

				myTrigger.enabled = true;
				myTrigger.SendMessage ("DoTriggerAction");

                if (particle != null)
                {
                    particle.Stop();
                    particle.Clear();
                }

                if (objectToDestroy != null)
                {
                    holdTimer.SetActive(false);
                    // The timer UI is hidden at once, while the object is destroyed half a second
                    // later.
                    Invoke("DestroyTrigger", 0.5f);
                }

				Debug.Log ("Finished Hold");
			}
		}
	}

	private void DestroyTrigger()
	{
		Destroy (objectToDestroy);
	}
}
