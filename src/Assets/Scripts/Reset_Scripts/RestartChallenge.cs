/*
 * On click, reloads the active scene by name and destroys the GameObject named Results that Start
 * looked up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class RestartChallenge : MonoBehaviour, IPointerClickHandler {

   GameObject results;
	// Use this for initialization
	void Start () {
        results = GameObject.Find("Results");
	}
	

    public void OnPointerClick(PointerEventData eventData)
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        // delete results messenger 
        Destroy(results);
    }
}
