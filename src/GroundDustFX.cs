/*
 * Ground-effect dust under the drone. Each frame a ray cast along the drone's local down axis
 * finds the surface below and moves this object to the hit point. It chooses a particle system,
 * plus an optional child system, by the surface's collision type. Effects play while the drone is
 * within 0.3 units of the surface with thrust output above 1000. They stop otherwise and pause
 * while a CameraResults object exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundDustFX : MonoBehaviour {

    //get drone
    private Control drone;
    public ParticleSystem particle;
    //different particle effects for difference contact surfaces
    public ParticleSystem dirt;
    public ParticleSystem grass;
    public ParticleSystem rock;
    public ParticleSystem wood;
    public ParticleSystem straw;
    public ParticleSystem subParticle;
    public ParticleSystem.ShapeModule shape;


	// Use this for initialization
	void Start () {
        drone = FindObjectOfType<Control>();        
        // Dirt is the default, so particle refers to a system before the first raycast hit.
        particle = dirt;
        StopAll();
        shape = particle.shape;
        // The emitter radius matches the drone collider's width minus 0.2.
        shape.radius = drone.GetComponent<BoxCollider>().bounds.size.x - 0.2f;
    }

    float distanceToGround;

    // Update is called once per frame
    void Update () {
        //if we have a drone in scene
        if (drone != null)
        {
            //draw a raycast from the drone, in its down direction
            Ray downRay = new Ray(drone.transform.position, -drone.transform.up);
            RaycastHit hit;            
            if (Physics.Raycast(downRay, out hit))
            {
                // A surface without CollisionSFXController keeps the previous selection but still
                // moves the emitter.
                if (hit.transform.GetComponent<CollisionSFXController>())
                {
                    particle = ParticleByType(hit.transform.GetComponent<CollisionSFXController>().collisionType);
                    subParticle = SubParticle(hit.transform.GetComponent<CollisionSFXController>().collisionType);
                }
                transform.position = hit.point;
                // distanceToGround persists, so on a frame where the ray misses, the last distance
                // is reused.
                distanceToGround = Vector3.Distance(downRay.origin, hit.point);
            }
        }

        //play effect when drone is close to ground and is airborn
        if (distanceToGround < 0.3f && drone.thrustOutput > 1000)
        {
            particle.Play();
            if (subParticle != null)
                subParticle.Play();
        }
        else
        {
            // Stopping every surface system, not just the current one, ends any effect left
            // playing from an earlier surface.
            StopAll();
        }

        //if loaded into results scene
        if (GameObject.Find("CameraResults") != null)
        {
            particle.Pause();
            if (subParticle != null)
                subParticle.Pause();
        }

    }

    private void StopAll()
    {
        particle.Stop();
        dirt.Stop();
        grass.Stop();
        wood.Stop();
        straw.Stop();
        rock.Stop();
        if (subParticle != null)
            subParticle.Stop();
    }


    private ParticleSystem ParticleByType(CollisionType t)
    {
        if (t == CollisionType.Grass)
        {
            return grass;
        }

        if (t == CollisionType.Wood)
        {
            return wood;
        }

        if (t == CollisionType.Concrete)
        {
            return rock;
        }

        if (t == CollisionType.Straw)
        {
            return straw;
        }
        // Any type not listed, dirt included, falls back to the dirt system.
        return dirt;
    }

    private ParticleSystem SubParticle(CollisionType t)
    {
        if (t == CollisionType.Grass)
        {
            // A surface's secondary effect is the first child of its system; concrete and unlisted
            // types have none.
            return grass.transform.GetChild(0).GetComponent<ParticleSystem>();
        }

        if (t == CollisionType.Wood)
        {
            return wood.transform.GetChild(0).GetComponent<ParticleSystem>();
        }

        if (t == CollisionType.Concrete)
        {
            return null;
        }

        if (t == CollisionType.Straw)
        {
            return straw.transform.GetChild(0).GetComponent<ParticleSystem>();
        }
        return null;
    }
}
