using UnityEngine;

public class RaceTriggerAnimation : MonoBehaviour
{
    public GameObject go;
    public ParticleSystem particle;

    void Start()
    {
        // new instantiate
        GameObject animationPrefab = Resources.Load("TriggerAnimator") as GameObject; 
        // The spawned animator becomes this object's parent, so animating it moves this trigger
        // with it.
        go = Instantiate(animationPrefab, transform.position, Quaternion.identity);
        //move the go to where the object is placed
        go.transform.position = transform.position;
        //set this gameobjects parent to the go
        transform.parent = go.transform;
    }

   
   void OnTriggerEnter(Collider col)
    {
        if(col.gameObject.tag == "Drone")
        {
            // Unity's == also reports a destroyed object as null, so an animator removed since
            // Start is spawned again here.
            if(go == null)
            {
                GameObject animationPrefab = Resources.Load("TriggerAnimator") as GameObject;
                go = Instantiate(animationPrefab, transform.position, Quaternion.identity);
            }

            //stop particles - this is a temporary fix for the issue of lagging trigger animations 
            // NOTE - if you move the position of a particle system the whole thing drops to less than one fps
            if(particle != null)
            {
                particle.Stop();
                particle.Clear();
            }

            go.transform.position = transform.position;
            // Reparent before playing so the pop-out moves this object from its current spot.
            transform.parent = go.transform;
            go.GetComponent<Animator>().Play("TriggerPopOutNew");
        }
    }
}
