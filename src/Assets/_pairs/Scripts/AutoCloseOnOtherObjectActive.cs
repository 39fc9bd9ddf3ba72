/*
 * Every frame, deactivates its own GameObject once any listed object is active in the hierarchy;
 * it then stays off until something reactivates it.
 */
using UnityEngine;

public class AutoCloseOnOtherObjectActive : MonoBehaviour 
{
	[SerializeField]
	private GameObject[] m_ListenFor;

	void Update()
	{
		for( int i = 0; i < m_ListenFor.Length; i++ )
		{
			if( m_ListenFor[i].activeInHierarchy )
			{
				gameObject.SetActive( false );
				break;
			}
		}
	}
}
