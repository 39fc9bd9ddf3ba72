/*
 * Flips an on flag, plays the FadeIn or FadeOut animator state to match, and passes the new flag
 * to the scene's PopulateLibrary so it can block its buttons.
 */
using UnityEngine;

public class MediaButtonToggle : MonoBehaviour {

    public bool on;

    public Animator anim;

    public void FadeToggle()
    {
        on = !on;

        if (on)
        {
            anim.Play("FadeIn");
        }
        else
        {
            anim.Play("FadeOut");
        }

        PopulateLibrary lib = FindObjectOfType<PopulateLibrary>();

        if (null != lib)
        {
            lib.BlockButtons(on);
        }
    }

    /// <summary>
    /// On and Off set the flag only, with no animation or library call.
    /// </summary>
    public void On()
    {
        on = true;
    }

    public void Off()
    {
        on = false;
    }

    public void FadeIn()
    {
        anim.Play("FadeIn");
    }

    public void FadeOut()
    {
        anim.Play("FadeOut");
    }

}
