using UnityEngine;

//* Sits on the NextMedia / PreviousMedia viewer images: the library index of the media they show
public class AnimEventsMedia : MonoBehaviour
{
	public int index;

	//* Animation event of their "Swipe" clip: opens the media at index, as a tap on its library tile does
	public void OpenMedia()
	{
		foreach (LibraryButton button in FindObjectsOfType<LibraryButton>())
		{
			if (button.index == index)
			{
				button.SetClickedMedia();
				button.SetSiblingMedia();
				return;
			}
		}
	}
}
