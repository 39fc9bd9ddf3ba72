/*
 * Drives a chain of trigger checkpoints that the drone passes in order. Start links each
 * checkpoint to the next entry of triggerZone. Entering one with a collider tagged "Drone" raises
 * onEnter, plays audio and hides this checkpoint. It then activates the next one and marks it as
 * flying, so that one's Update swaps in material[1]. A shared ResetCheckpoint, when assigned, has
 * firstTrigger cleared on any trigger entry and its index advanced on each drone hit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class Checkpoint : MonoBehaviour
{
    internal Checkpoint next;
    public ResetCheckpoint resetCheckpoint;
    public GameObject[] triggerZone;
    public Highlight highlight = Highlight.No;
    public Renderer rend;
    public int index;
    public Material[] material;
    public bool isFlying;
    public new AudioSource audio;

    internal CheckpointEvent onEnter = new CheckpointEvent();

    void Start ()
    {

        if (this.highlight == Highlight.No)
        {
            this.rend = triggerZone[index].GetComponent<Renderer>();
        }
        // The last entry of triggerZone gets no next, so passing it activates nothing further.
        if (index + 1 < triggerZone.Length)
        {
            next = triggerZone[index + 1].GetComponent<Checkpoint>();
        }

    }

    void Update()
    {
        if (highlight == Highlight.No)
        {
            if (isFlying && (gameObject != null))
                rend.material = material[1];
        }
    }

    /// <summary>
    /// Everything before the yield runs in the same frame: it restores material[0] and deactivates
    /// the object, then leaves isFlying true so Update reapplies material[1] once the object is
    /// active again.
    /// </summary>
    IEnumerator DelayChange()
    {
        isFlying = false;
        rend.material = material[0];
        gameObject.SetActive(false);
        this.isFlying = true;
        yield return null;
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(0.5f);
        this.gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider collider)
    {
        if (resetCheckpoint != null)
        {
            resetCheckpoint.firstTrigger = false;
        }
        if (collider.gameObject.tag == "Drone")
        {
            onEnter.Invoke(this);

            this.audio.Play();
            if (highlight == Highlight.No)
            {
                StartCoroutine(DelayChange());
            }
            else
            {
                StartCoroutine(Delay());
            }

            if (next != null)
            {
                next.gameObject.SetActive(true);
                next.isFlying = true;
            }
            if (resetCheckpoint != null)
            {
                resetCheckpoint.index++;
            }
        }
    }

    internal void Reset()
    {
        gameObject.SetActive(false);
    }

    internal void Prime()
    {
        gameObject.SetActive(true);
    }

    public class CheckpointEvent : UnityEvent<Checkpoint>
    {
    }
}
