/*
 * Keeps exactly one entry of images enabled and disables all the others, like a selection
 * highlight. The index comes from a UI event argument or from the public myIndex field.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectToButtons : MonoBehaviour
{
    public Image[] images;
    public int myIndex = 0;

	/// <summary>
	/// An i outside the array's range disables every image.
	/// </summary>
	public void LetConnectWithEachOther (int i)
	{
        for (int j = 0; j < images.Length; ++j)
        {
            if (j == i)
            {
                images[j].enabled = true;
            }
            else
            {
                images[j].enabled = false;
            }
        }
	}

    public void LetConnectWithEachOtherFromSwipe()
    {
        for (int j = 0; j < images.Length; ++j)
        {
            if (j == myIndex)
            {
                images[j].enabled = true;
            }
            else
            {
                images[j].enabled = false;
            }
        }
    }
}
