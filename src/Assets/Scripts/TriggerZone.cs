using UnityEngine;

/// <summary>
/// This script is attached to the trigger pad interactables. When the drone has collided with the drone collider, 
/// the interactables trigger off. Triggers the on board to say its said text and then depending on the pad is will
/// either trigger off the flight area markers or trigger off the next trigger pad.
/// </summary>
public class TriggerZone : MonoBehaviour
{

    /// <summary>
    /// This audio file is attached to the trigger pad interactables. When the droned has triggered this trigger it will say phases which help guide the student through
    /// the tutorial.
    /// </summary>
    public GameObject triggerAudio;
    /// <summary>
    /// This prefab is attached to the trigger pad interactables. When the drone has reached the correct interactable, it will trigger off the bonus token .
    /// </summary>
    public GameObject triggerChange;

    /// <summary>
    /// This material is attached to the trigger pad interactables. When the drone has collided with the interactable, the mesh will be change to the material attached to the object.
    /// </summary>
    public Material material;
    /// <summary>
    /// This particle emitter is for the marker pads. When a pad has been collided with, its particles are stopped and cleared.
    /// </summary>
    public ParticleSystem particle;
    /// <summary>
    /// This colliderChange is used to trigger off the bonus token.
    /// </summary>
    public ColourChange colourChange = ColourChange.No;

    /**
      * <summary>
      * Audio will play and mesh will change once the drone has collided with the attached trigger pad.
      * </summary>
      * <param name="other">Other is the collider that is to be collided with the <see cref="TriggerZone"/> collider.</param>
      */
    private void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged "Drone" set off the pad; any other collider just gets the stay and
        // exit log lines.
        if (other.gameObject.tag == "Drone")
        {

            if (triggerAudio != null)
            {
                triggerAudio.SetActive(true);
            }

            // triggerChange and material are only read when colourChange is No, so other pads can
            // leave them unset.
            if (colourChange == ColourChange.No)
            {
                triggerChange.GetComponent<Renderer>().material = material;
            }

            if (particle != null)
            {
                // Stop ends emission, and Clear removes particles already alive, so the pad's
                // effect vanishes at once rather than fading out.
                particle.Stop();
                particle.Clear();
            }

            // Invoke finds the method by its name string, so renaming DestroyObject breaks this
            // without a compile error. Another Drone entry within the half second runs these steps
            // again.
            Invoke("DestroyObject", 0.5f);
            Debug.Log("Object Entered the trigger zone");
        }
    }

    private void OnTriggerStay(Collider other)
    {
        Debug.Log("Object is within the trigger zone");
    }

    /**
     * <summary>
     * A debug statement to show if the drone has exited the collider. To prevent being accidently trigger at take off.
     * </summary>
     * <param name="other">Other is the collider that is exiting the <see cref="TriggerZone"/> collider.</param>
     * 
     * <example>
     * <code>
     *  void OnTriggerExit(Collider other)
     *  {
     *      Debug.Log("Object Exited the trigger zone");
     *  }
     * </code>
     * </example>
    */

    private void OnTriggerExit(Collider other)
    {
        Debug.Log("Object Exited the trigger zone");
    }

    /**
     * <summary>
     * Destorys a tutorial object.
     * </summary>
     * 
     * * <example>
     * <code>
     * void DestroyObject()
     * {
     *      Destroy(gameObject);
     * }
     * </code>
     * </example>
     */
    void DestroyObject()
    {
        Destroy(gameObject);
    }
}
