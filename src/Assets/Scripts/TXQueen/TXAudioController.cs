/*
 * Plays transmitter sound effects by index from txSoundClips through one AudioSource, and for some
 * events also drives DroneLED flash patterns. Each method swaps the source's clip and restarts it,
 * so a new sound cuts off whatever was playing. The array needs at least 26 clips, since the
 * highest index used is 25. The DroneLED is looked up once in Awake; gSfxPaired checks it for
 * null, while the boot-up, take-off, land, landed, manual and fail-safe methods call it directly
 * and need it present.
 */
using UnityEngine;

public class TXAudioController : MonoBehaviour {

    public AudioClip[] txSoundClips;
    public AudioSource audio;
    DroneLED droneLED;

    void Awake()
    {
       // FindObjectOfType returns null when no DroneLED exists at Awake, and the lookup is not
       // repeated.
       droneLED = FindObjectOfType<DroneLED>();
    }

    public void gSfxBeepTrim()
    {
        audio.clip = txSoundClips[25];
        audio.Play();
    }

    public void gSfxBootUp()
    {
        audio.clip = txSoundClips[19];
        audio.Play();
        droneLED.BootUpFlash();
    }

    public void gSfxTakeOff()
    {
        audio.clip = txSoundClips[9];
        audio.Play();
        // Take-off and landed both clear any running LED pattern rather than starting a new one.
        droneLED.StopAllTheThings();
    }

    public void gSfxLand()
    {
        audio.clip = txSoundClips[3];
        audio.Play();    
        droneLED.AutoLandFlash();
    }

    public void gSfxLanded()
    {
        audio.clip = txSoundClips[8];
        audio.Play();
        droneLED.StopAllTheThings();
    }

    public void gSfxManual()
    {
        audio.clip = txSoundClips[24];
        audio.Play();
        droneLED.ManualSwitchFlash();
    }

    public void gSfxTimeOut()
    {
        audio.clip = txSoundClips[22];
        audio.Play();
    }

    public void gSfxConfirm()
    {
        audio.clip = txSoundClips[13];
        audio.Play();
    }

    public void gSfxVideoOn()
    {
        audio.clip = txSoundClips[10];
        audio.Play();
    }

    public void gSfxCalibrate()
    {
        audio.clip = txSoundClips[15];
        audio.Play();
    }

    public void gSfxTrimReset()
    {
        audio.clip = txSoundClips[11];
        audio.Play();
    }

    public void gSfxSearchUnpaired()
    {
        audio.clip = txSoundClips[4];
        audio.Play();
    }

    public void gSfxSearchDisconnected()
    {
        audio.clip = txSoundClips[0];
        audio.Play();
    }

    public void gSfxPaired()
    {
        audio.clip = txSoundClips[17];
        audio.Play();

        if (droneLED != null)
        {
            // Existing LED patterns are stopped first so the pair flash starts from a cleared
            // state.
            droneLED.StopAllTheThings();
            droneLED.PairFlash();
        }
    }

    public void gSfxDisconnected()
    {
        audio.clip = txSoundClips[23];
        audio.Play();
    }

    public void gSfxErrUnpaired()
    {
        audio.clip = txSoundClips[5];
        audio.Play();
    }

    public void gSfxErrDisconnected()
    {
        audio.clip = txSoundClips[21];
        audio.Play();
    }

    public void gSfxErrBadAngle()
    {
        audio.clip = txSoundClips[16];
        audio.Play();
    }

    public void gSfxErrFailSafe()
    {
        audio.clip = txSoundClips[1];
        audio.Play();
		droneLED.FailSafeFlash();
    }

    public void gSfxErrTimeout()
    {
        audio.clip = txSoundClips[7];
        audio.Play();
    }

    public void gSfxBeepAltUp()
    {
        audio.clip = txSoundClips[14];
        audio.Play();
    }

    public void gSfxBeepAltDn()
    {
        audio.clip = txSoundClips[20];
        audio.Play();
    }

    public void gSfxHuntUp()
    {
        audio.clip = txSoundClips[18];
        audio.Play();
    }

    /// <summary>
    /// Hunting down plays the same clip, index 18, as hunting up.
    /// </summary>
    public void gSfxHuntDn()
    {
        audio.clip = txSoundClips[18];
        audio.Play();
    }

    public void gSfxHuntOK()
    {
        audio.clip = txSoundClips[12];
        audio.Play();
    }

    public void gSfxBatteryLow()
    {
        audio.clip = txSoundClips[6];
        audio.Play();
    }

}
