/*
 * Forwards a button press to a FullscreenPreview found anew in the scene each frame.
 */
using UnityEngine;

public class CameraResultsButton : MonoBehaviour
{
    FullscreenPreview fP;

    private void Update()
    {
        fP = FindObjectOfType<FullscreenPreview>();
    }

    public void AccessExitFullscreen()
    {
        fP.ExitImageFullScreen();
    }
}
