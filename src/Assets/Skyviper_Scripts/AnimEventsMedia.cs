using UnityEngine;

//* Sits on the NextMedia / PreviousMedia viewer images: the library index of the media they show
public class AnimEventsMedia : MonoBehaviour
{
	public int index;
}
