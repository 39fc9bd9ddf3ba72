/*
 * Scrolls a RawImage texture sideways by speed UV units per second, adding to the offset every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UVScroll : MonoBehaviour {

	private RawImage image;
	public float speed;
	private float x;
	
	void Start()
	{
		image = GetComponent<RawImage>();
	}
	void Update()
	{
		x += (1f * Time.deltaTime * speed);
		image.uvRect = new Rect(x, 0, 1, 1);
	}
}
