/*
 * Holding the mouse on this object for three seconds shows every delete button and enters delete
 * mode, and holding again for three seconds hides them and leaves it. OnMouseDown and OnMouseUp
 * set the delete flag that Update reads each frame. The timer counts up toward 3 outside the mode
 * and down toward 0 inside it.
 */
using UnityEngine;

public class DeleteMedia : MonoBehaviour {

    public float timer;
    public bool delete;
    public bool deleteModeActive;

    public GameObject[] deleteButton;

    void Update()
    {
        if (!deleteModeActive)
        {
            if (delete)
            {
                timer += Time.deltaTime;
            }
            else
            {
                timer = 0;
            }

            if (timer >= 3) // means enter deletion mode
            {
                for (int i = 0; i < deleteButton.Length; i++)
                {
                    deleteButton[i].SetActive(true);
                    deleteModeActive = true;
                }
            }
        }

        if(deleteModeActive)
        {
            if (delete)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // Releasing resets the countdown to the full three seconds, so a partial hold
                // never carries over to the next press.
                timer = 3;
            }

            if (timer <= 0) // means exit deletion mode
            {
                EndDeleteMode();
            }
        }
    }

    public void OnMouseDown()
    {
        delete = true;
    }

    public void OnMouseUp()
    {
        delete = false;
    }

    public void EndDeleteMode ()
    {
        for (int i = 0; i < deleteButton.Length; i++)
        {
            deleteButton[i].SetActive(false);
            deleteModeActive = false;
        }
    }
}
