/*
 * Sets the "_Blur" shader float on the quad's material each frame from speed, which is written
 * from outside this class.
 */
using UnityEngine;

public class SpinBlur : MonoBehaviour
{
    public Renderer quad;

    private Material material;

    internal float speed;

    private float persistenceOfVision = .05f;

    // Use this for initialization
    void Start()
    {
        if (quad != null)
        {
            // The renderer is given its own material object, which is the one Update then writes
            // to.
            material = new Material(quad.material);
            quad.material = material;
        }  

    }

    // Update is called once per frame
    void Update()
    {
        // Example: speed 3600 gives 3600/360*.05 = .5; anything from 7200 upward clamps to 1.
        if (material != null) material.SetFloat("_Blur", Mathf.Clamp01(speed/360f*persistenceOfVision));
    }

    public void Show(bool show)
    {
        quad.enabled = show;
    }
}
