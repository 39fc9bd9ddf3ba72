/*
 * Opens the serialized address through Unity's Application.OpenURL.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour 
{
	[SerializeField]
	private string m_URL;

	public void Open() 
	{
		Application.OpenURL(m_URL);
	}
}
