/*
 * On start, shows the Android help panel and hides the iOS panel.
 */
using UnityEngine;

public class HelpPanelController : MonoBehaviour
{
    public GameObject android;
    public GameObject iOS;

    void Start ()
    {
        iOS.SetActive(false);
        android.SetActive(true);
    }
}
