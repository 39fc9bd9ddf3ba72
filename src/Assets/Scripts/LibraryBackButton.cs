/*
 * Back closes the library by calling ForceClose on the first PopulateLibrary found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class LibraryBackButton : MonoBehaviour
{
    public ButtonState button;

    [Header("Animator")]
    public Animator anim;

    public void Back()
    {
        FindObjectOfType<PopulateLibrary>().ForceClose();
    }
}
