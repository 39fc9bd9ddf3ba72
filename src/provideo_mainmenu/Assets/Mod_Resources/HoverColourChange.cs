/*
 * Applies one material from materials, by index, to the body renderer and both prop renderers
 * together.
 */
using UnityEngine;

public class HoverColourChange : MonoBehaviour
{
	public Material[] materials;
	public Renderer renderer;
	public Renderer prop1;
	public Renderer prop2;

    public void SetColour(int i)
	{
		renderer.material = materials[i];
        prop1.material = materials[i];
        prop2.material = materials[i];
	}

}
