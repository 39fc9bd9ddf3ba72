/*
 * Plays a surface-specific impact sound and spawns a matching particle prefab wherever this object
 * collides. Start loads the four effect prefabs from Resources by name and keeps the AudioSource
 * disabled for half a second, then DelaySound turns it back on. OnCollisionEnter picks a clip and
 * an effect from collisionType and spawns the effect at the first contact point.
 */
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class CollisionSFXController : MonoBehaviour
{
    public CollisionType collisionType;
    public AudioSource audio;
    /// <summary>
    /// Holds 0 or 1 from the latest collision, used as an index into whichever clip library
    /// applies.
    /// </summary>
    private int random;
    /// <summary>
    /// Indexed with 0 or 1 only, so each library used by a collision type needs at least two clips.
    /// </summary>
    public AudioClip[] brickLibrary;
    public AudioClip[] metalLibrary;
    public AudioClip[] woodLibrary;
    public AudioClip[] grassLibrary;
    public AudioClip[] otherLibrary;
    public AudioClip singleClip;

    //Collision Effects
    private GameObject collisionFX;
    private GameObject grassFX;
    private GameObject rockFX;
    private GameObject strawFX;
    private GameObject woodFX;

    /// <summary>
    /// Keeps the AudioSource off at first, so hits in the first 0.5 s after Start play no sound.
    /// </summary>
    private void Start ()
    {
        this.audio = this.gameObject.GetComponent<UnityEngine.AudioSource>();
        this.audio.enabled = false;
        this.grassFX = Resources.Load("GrassCollisionFX") as GameObject;
        this.rockFX = Resources.Load("RockCollisionFX") as GameObject;
        this.strawFX = Resources.Load("StrawCollisionFX") as GameObject;
        this.woodFX = Resources.Load("WoodCollisionFX") as GameObject;
        Invoke("DelaySound", 0.5f);
    }

    private void DelaySound()
    {
        this.audio.enabled = true;
    }

    private void OnCollisionEnter(Collision collider)
    {
        // The integer Range excludes its upper bound, so this yields only 0 or 1.
        this.random = Random.Range(0, 2);

        if (this.audio != null)
        {
            // Brick and Concrete share both the brick clips and the rock effect.
            if (this.collisionType == CollisionType.Brick || this.collisionType == CollisionType.Concrete)
            {
                this.audio.PlayOneShot(this.brickLibrary[this.random], 1f);
                this.collisionFX = this.rockFX;
            }
            if (this.collisionType == CollisionType.Metal)
            {
                this.audio.PlayOneShot(this.metalLibrary[this.random], 1f);
                this.collisionFX = this.rockFX;
            }
            if (this.collisionType == CollisionType.Wood)
            {
                this.audio.PlayOneShot(this.woodLibrary[this.random], 1f);
                this.collisionFX = this.woodFX;
            }
            if (this.collisionType == CollisionType.Grass)
            {
                this.audio.PlayOneShot(this.grassLibrary[this.random], 1f);
                this.collisionFX = this.grassFX;
            }
            if (this.collisionType == CollisionType.Straw)
            {
                // Straw plays from otherLibrary but spawns the straw effect.
                this.audio.PlayOneShot(this.otherLibrary[this.random], 1f);
                this.collisionFX = this.strawFX;
            }
            if (this.collisionType == CollisionType.NotMulti)
            {
                this.audio.PlayOneShot(this.singleClip, 1f);
                this.collisionFX = this.rockFX;
            }
        }
        // Spawns the prefab chosen by this or an earlier collision, using only the first contact.
        Instantiate(this.collisionFX, collider.contacts[0].point, Quaternion.identity);
    }
}
