/*
 * Drives drone status lights by toggling every scene object tagged GreenLED or RedLED on and off
 * from coroutines, one per flash pattern. The public flash methods start the patterns by name. The
 * looping patterns run until StopAllTheThings stops every coroutine and leaves all lights on.
 * Pairing is the one timed pattern: Update advances timer while pairing is set, and YieldPairFlash
 * stops once timer passes one second. Starting a second pattern without stopping the first lets
 * both toggle the same lights.
 */
using UnityEngine;
using System.Collections;

public class DroneLED : MonoBehaviour {

    public GameObject[] greenLED;
    public GameObject[] redLED;

    public float timer;
    public bool pairing;

	void Start () 
    {
        // The tag lookup covers the whole scene, not just this object's children, and runs once,
        // so LEDs added after Start are not flashed.
        greenLED = GameObject.FindGameObjectsWithTag("GreenLED");
        redLED = GameObject.FindGameObjectsWithTag("RedLED");
	}
	
	void Update () 
    {
        // Timer only grows while pairing is set, and only until it passes 1 second; YieldPairFlash
        // reads it as its stop condition.
        if (pairing == true && timer <= 1)
        {
            timer = timer + Time.deltaTime;
        }
	}
    
    public void BootUpFlash()
    {
        StartCoroutine("YieldBootUpFlash");
    }

    public void PairFlash()
    {
        StartCoroutine("YieldPairFlash");
    }

    public void AutoLandFlash()
    {
        StartCoroutine("YieldAutoLandFlash");
    }

    public void ManualSwitchFlash()
    {
        StartCoroutine("YieldManualSwitchFlash");
    }

    public void FailSafeFlash()
    {
        StartCoroutine("YieldFailSafeFlash");
    }

    public void StopAllTheThings()
    {
        // Halts whichever patterns are running and resets the pairing state, so the next PairFlash
        // again lasts about a second; all lights end up on.
        StopAllCoroutines();
        pairing = false;
        timer = 0;
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(true);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(true);
        }
    }

    IEnumerator YieldBootUpFlash()
    {
        // Both colours go off and on together every 0.08 s, a 0.16 s cycle, until stopped.
        while (true)
        {
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(false);
            }
            foreach (GameObject Red in redLED)
            {
                Red.SetActive(false);
            }
            yield return new WaitForSeconds(0.08f);
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(true);
            }
            foreach (GameObject Red in redLED)
            {
                Red.SetActive(true);
            }
            yield return new WaitForSeconds(0.08f);
        }
    }

    IEnumerator YieldPairFlash()
    {
        pairing = true;

        // Green only, 0.03 s off and 0.03 s on. The check runs once per 0.06 s cycle, so the flash
        // can run up to one cycle past the second timed by Update. Timer and pairing are reset on
        // exit, so a later call starts fresh.
        while (timer <= 1)
        {
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(false);
            }
            yield return new WaitForSeconds (0.03f);
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(true);
            }
            yield return new WaitForSeconds(0.03f);
        }
        pairing = false;
        timer = 0;
    }

    /// <summary>
    /// Green only, 0.5 s off then 0.25 s on, repeating until stopped; red is left as it was.
    /// </summary>
    IEnumerator YieldAutoLandFlash()
    {
        while (true)
        {
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(false);
            }
            yield return new WaitForSeconds(0.5f);
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(true);
            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Four off/on pulses of both colours at 0.07 s per step, about 0.49 s in all, ending with
    /// every light on. Unlike the other flashes, it ends by itself.
    /// </summary>
    IEnumerator YieldManualSwitchFlash()
    {
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(false);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(false);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(true);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(true);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(false);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(false);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(true);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(true);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(false);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(false);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(true);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(true);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(false);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(false);
        }
        yield return new WaitForSeconds(0.07f);
        foreach (GameObject Green in greenLED)
        {
            Green.SetActive(true);
        }
        foreach (GameObject Red in redLED)
        {
            Red.SetActive(true);
        }
    }

    IEnumerator YieldFailSafeFlash()
    {
        // Both colours go 0.125 s off and 0.125 s on, a 4 Hz blink, until stopped.
        while (true)
        {
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(false);
            }
            foreach (GameObject Red in redLED)
            {
                Red.SetActive(false);
            }
            yield return new WaitForSeconds(0.125f);
            foreach (GameObject Green in greenLED)
            {
                Green.SetActive(true);
            }
            foreach (GameObject Red in redLED)
            {
                Red.SetActive(true);
            }
            yield return new WaitForSeconds(0.125f);
        }
    }
}
