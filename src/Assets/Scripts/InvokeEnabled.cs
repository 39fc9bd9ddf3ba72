/*
 * One second after start, enables the assigned level loader or, if none is set, this button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InvokeEnabled : MonoBehaviour {

    public GoToLevel levelLoad;
	// Use this for initialization
	void Start ()
    {
        // Invoke finds the method by its name, so renaming ButtonEnabled stops it running.
        Invoke("ButtonEnabled", 1.0f);
	}

    private void ButtonEnabled()
    {
        if(levelLoad == null)
        {
            GetComponent<Button>().interactable = true;
        }
        else
        {
            levelLoad.enabled = true;
        }        
    }	
}
