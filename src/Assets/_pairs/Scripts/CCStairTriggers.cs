/*
 * Lights one stair trigger by swapping its material when the shared counter reaches its index. A
 * drone entering a trigger steps every instance's counter up, or down after the counter has hit 5.
 */
using UnityEngine;

public class CCStairTriggers : MonoBehaviour {

	public GameObject[] triggers;
	public Renderer rend;
	public Material[] material;
	public int index;
	public int triggerIndex;
	public bool up = true;

	// Use this for initialization
	void Start () 
	{
		rend = triggers[index].GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// material[1] marks the active step and material[0] every other step.
		if(triggerIndex == index)
		{
			rend.material = material[1];
		}
		
		else
		{
			rend.material = material[0];
		}
		
		if(triggerIndex == 5)
		{
			triggerIndex = 5;
			up = false;
		}
	}
	
	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.tag == "Drone")
		{
			CCStairTriggers[] ccTriggers = FindObjectsOfType<CCStairTriggers>();
			foreach(CCStairTriggers trigger in ccTriggers)
			{
				if(up)
				{
					// The direction comes from this instance's up flag and is applied to every
					// instance.
					trigger.triggerIndex++;
				}
				
				else
				{
					trigger.triggerIndex--;
				}
			}
		}
	}
}
