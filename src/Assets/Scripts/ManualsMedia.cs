/*
 * Opens the URL field through Application.OpenURL when LoadAndPlay is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManualsMedia : MonoBehaviour
{
    public MediaPlayerCtrl media;
    public string file;
    public string URL;

    public void LoadAndPlay()
    {
        Application.OpenURL(URL);
    }
}
