/*
 * On Awake, points the rotor's forward along centre's up axis, with its up facing away from
 * centre.
 */
using UnityEngine;

public class AlignRotor : MonoBehaviour 
{
	public Transform centre;

	void Awake()
	{
		transform.LookAt( transform.position + centre.up, (transform.position - centre.position).normalized );
	}
}
