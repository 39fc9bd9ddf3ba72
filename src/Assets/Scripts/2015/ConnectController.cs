/*
 * Drives the controller-connect button through a pairing state machine over the ConnectBLE and
 * DroneBLE singletons. ButtonPress starts a search or, in any state but None, cancels it. Update
 * polls the BLE objects and moves pairState from Searching to Found and from Pairing to Paired.
 * The DoSearch and DoPairing coroutines watch pairState to animate the button text and ring, and
 * hand off to the next stage or reset. Once connected, Update also shows the live stick and button
 * values.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConnectController : MonoBehaviour
{
    public Image ring;
    public Text buttonText;
    public Image bluetoothIcon;
    public Color bluetoothIconOff;
    public Color bluetoothIconOn;
    /// <summary>
    /// Written both by Update and by the coroutines; the coroutines loop only while it keeps the
    /// value they expect.
    /// </summary>
    public PairingState pairState;

    private GameObject instanceObject;
    /// <summary>
    /// Set only together with BLEinstance in ButtonPress, so Update's non-null check on BLEinstance
    /// also guards this.
    /// </summary>
    private ConnectBLE instance;
    private DroneBLE BLEinstance;

    public Text t;
    public Text values;
    private string s = string.Empty;
    private string previous = string.Empty;

    public GameObject toolTip;
    public Text toolTipText;
    [Multiline]
    public string toolTipText01 = string.Empty;
    [Multiline]
    public string toolTipText02 = string.Empty;
    public bool searchSequenceEnabled;
    private bool shownToolTip;

    public const int MAX_DRONES = 4;
    private DroneBLE[] drones = new DroneBLE[MAX_DRONES];
    private BleDroneInfo[] droneinfo = new BleDroneInfo[MAX_DRONES];

    private int id;
    private float roll;
    private float throttle;
    private float yaw;
    private float pitch;

    /// <summary>
    /// If a DroneBLE is already fully connected, starts in Paired, so the first press cancels
    /// rather than searches.
    /// </summary>
    private void Start ()
    {
        DroneBLE drone = FindObjectOfType<DroneBLE> ();
        if (drone != null && drone.IsFullyConnected ())
        {
            buttonText.text = "CONTROLLER CONNECTED";
            pairState = PairingState.Paired;
        }
    }

    public void ButtonPress ()
    {
        // The first press in None only shows the first tooltip. The second press shows the second
        // tooltip, sets searchSequenceEnabled and starts the search.
        if (pairState == PairingState.None)
        {
            if (!shownToolTip)
            {
                toolTip.SetActive (true);
                toolTipText.text = toolTipText01;
            }
            else
            {
                toolTipText.text = toolTipText02;
                searchSequenceEnabled = true;
            }
            if (searchSequenceEnabled)
            {
                if (instance == null)
                {
                    instance = Singleton<ConnectBLE>.Instance;
                    Debug.Log ("Intsance Created: "+ instance);
                }
                if (BLEinstance == null)
                {
                    BLEinstance = Singleton<DroneBLE>.Instance;
                    Debug.Log ("BLEIntsance Created");
                }
                // The BLE host is initialised and enabled before StartSearch begins polling for
                // scans.
                instance.InitBLE (true);

                instance.EnableHost ();

                StartSearch ();
            }
            shownToolTip = true;
        }
        else
            Cancel ();
    }

    private void StartSearch ()
    {
        pairState = PairingState.Searching;
        StartCoroutine (GrowRing ());
        StartCoroutine (DoSearch ());
    }

    private void Cancel ()
    {
        StopAllCoroutines ();
        StartCoroutine (DoCancel ());
    }

    private void StartPair ()
    {
        pairState = PairingState.Pairing;
        StartCoroutine (GrowRing ());
        StartCoroutine (DoPairing ());
    }

    /// <summary>
    /// Fades the ring in while scaling it from 0.3 to 20 (15 units per second, about 1.3 s), then
    /// starts itself again, so it loops until StopAllCoroutines runs.
    /// </summary>
    IEnumerator GrowRing ()
    {
        GetComponent<TXAudioController> ().gSfxSearchUnpaired ();
        ring.color = new Color (1f, 1f, 1f, 0f);
        ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        float scaler = 0.3f;
        float alpha = 0f;
        while (ring.transform.localScale.x < 20)
        {
            alpha += 20 * Time.deltaTime;
            ring.color = new Color (1f, 1f, 1f, alpha);
            scaler += 15 * Time.deltaTime;
            ring.transform.localScale = new Vector3 (scaler, scaler, scaler);
            yield return null;
        }
        StartCoroutine (GrowRing ());
    }

    /// <summary>
    /// Every three seconds of dots this turns on scanning again, until Update changes pairState.
    /// </summary>
    IEnumerator DoSearch ()
    {
        while (pairState == PairingState.Searching)
        {
            buttonText.text = "SEARCHING.    ";
            yield return new WaitForSeconds (1f);
            buttonText.text = "SEARCHING. .  ";
            yield return new WaitForSeconds (1f);
            buttonText.text = "SEARCHING. . .";
            yield return new WaitForSeconds (1f);
            yield return null;
            instance.EnableScanning (true);
        }
        if (pairState == PairingState.Found)
        {
            bluetoothIcon.color = bluetoothIconOn;
            // All coroutines stop before StartPair, so the ring and pairing coroutines it starts
            // keep running.
            StopAllCoroutines ();
            StartPair ();

            ring.color = new Color (1f, 1f, 1f, 0f);
            ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        }
        if (pairState == PairingState.SearchFailed)
        {
            buttonText.text = "SEARCH FAILED";
            bluetoothIcon.color = bluetoothIconOff;
            yield return new WaitForSeconds (1f);
            buttonText.text = "CONNECT CONTROLLER";
            pairState = PairingState.None;
            // Stops the looping GrowRing after the one-second failure message; the ring reset
            // follows.
            StopAllCoroutines ();

            ring.color = new Color (1f, 1f, 1f, 0f);
            ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        }
    }

    /// <summary>
    /// Waits for Update to set Paired once the DroneBLE reports a full connection.
    /// </summary>
    IEnumerator DoPairing ()
    {
        while (pairState == PairingState.Pairing)
        {
            buttonText.text = "PAIRING.    ";
            yield return new WaitForSeconds (1f);
            buttonText.text = "PAIRING. .  ";
            yield return new WaitForSeconds (1f);
            buttonText.text = "PAIRING. . .";
            yield return new WaitForSeconds (1f);
            yield return null;
        }
        if (pairState == PairingState.Paired)
        {
            buttonText.text = "CONTROLLER CONNECTED";
            GetComponent<TXAudioController> ().gSfxPaired ();
            bluetoothIcon.enabled = false;
            StopAllCoroutines ();

            ring.color = new Color (1f, 1f, 1f, 0f);
            ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        }
        // Handles a PairingFailed state set outside this class; the shown code never sets it.
        if (pairState == PairingState.PairingFailed)
        {
            buttonText.text = "PAIRING FAILED";
            bluetoothIcon.color = bluetoothIconOff;
            yield return new WaitForSeconds (1f);
            buttonText.text = "CONNECT CONTROLLER";
            pairState = PairingState.None;
            StopAllCoroutines ();

            ring.color = new Color (1f, 1f, 1f, 0f);
            ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        }
    }

    void Update ()
    {
        if (BLEinstance != null)
        {
            // Found only takes effect during Searching, so a late scan result cannot jump back
            // into an earlier stage.
            if (instance.Found () && pairState == PairingState.Searching)
            {
                pairState = PairingState.Found;
            }
            if (BLEinstance.IsFullyConnected ())
            {
                if (pairState == PairingState.Pairing)
                {
                    pairState = PairingState.Paired;
                }
                // Bytes 4 to 7 of the last characteristic hold roll, pitch, throttle and yaw;
                // bytes 2 and 3 hold buttons and sensitivity.
                DroneBLE drone = FindObjectOfType<DroneBLE> ();
                roll = drone.GetLastCharacteristic2Byte (4);
                pitch = drone.GetLastCharacteristic2Byte (5);
                throttle = drone.GetLastCharacteristic2Byte (6);
                yaw = drone.GetLastCharacteristic2Byte (7);
                if (values != null)
                {
                    values.text = "Thrust: " + throttle.ToString () + "\nRoll: " + roll.ToString ()
                    + "\nPitch: " + pitch.ToString () + "\nYaw: " + yaw.ToString ()
                    + "\nButtons: " + drone.GetLastCharacteristic2Byte (2).ToString ()
                    + "\nSensitivity: " + drone.GetLastCharacteristic2Byte (3).ToString ();
                }
                //Reconnection
                if (FindObjectOfType<ReconnectionPanel> () != null && FindObjectOfType<ConnectedBLEController> () == null)
                {
                    FindObjectOfType<ReconnectionPanel> ().Continue ();
                }
            }
        }
    }

    /// <summary>
    /// Maps val linearly from [min, max] to [-1, 1], clamped; with min 0 and max 255, 255 gives 1
    /// and 0 gives -1.
    /// </summary>
    private float GetStickValue (int val, int min, int max)
    {
        return Mathf.Lerp (-1f, 1f, Mathf.InverseLerp (min, max, val));
    }

    // do not lerp throttle values
    private int Get255Value (int val)
    {
        return val;
    }

    /// <summary>
    /// Runs after Cancel has stopped every coroutine, and shows two seconds of text before the full
    /// reset.
    /// </summary>
    IEnumerator DoCancel ()
    {
        bluetoothIcon.color = bluetoothIconOff;
        ring.color = new Color (1f, 1f, 1f, 0f);
        ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        buttonText.text = "CANCELLING.    ";
        yield return new WaitForSeconds (1f);
        buttonText.text = "CANCELLING. .  ";
        yield return new WaitForSeconds (1f);
        ResetAndFailSafe ();
    }

    /// <summary>
    /// Also clears shownToolTip, so the next press starts again from the first tooltip.
    /// </summary>
    void ResetAndFailSafe ()
    {
        searchSequenceEnabled = false;
        toolTip.SetActive (false);
        shownToolTip = false;
        buttonText.text = "CONNECT CONTROLLER";
        bluetoothIcon.color = bluetoothIconOff;
        ring.color = new Color (1f, 1f, 1f, 0f);
        ring.transform.localScale = new Vector3 (.3f, .3f, .3f);
        pairState = PairingState.None;
        StopAllCoroutines ();
    }

    /// <summary>
    /// Does nothing once paired, so a live connection is never reset here.
    /// </summary>
    public void FailSafeCancel ()
    {
        if (pairState != PairingState.Paired)
        {
            buttonText.text = "CANCELLING.";
            ResetAndFailSafe ();
        }
    }

    /// <summary>
    /// Checks only that a DroneBLE exists in the scene, not that it is connected.
    /// </summary>
    public bool CheckConnection()
    {
        DroneBLE drone = FindObjectOfType<DroneBLE>();
        if (drone != null)
        {
            return true;
        }

        return false;
    }
}
