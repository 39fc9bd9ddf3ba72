/*
 * Starts loading the scene named by static next when this object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevel : MonoBehaviour
{
	internal static string next = "provideo_mainmenu";

    void Start () 
    {
		SceneManager.LoadSceneAsync(next);
    }

}
