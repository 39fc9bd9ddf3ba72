/*
 * Replays a recorded list of control inputs into a ControlAI, applying four entries per frame
 * while playing is true and starting from index 0 on Start. The target ControlAI is found in the
 * scene on Awake and can be swapped with SetDrone.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerInput
{
    public ControlType controlType;
    public float inputValue;
}



public class RecordInput : MonoBehaviour
{

    private ControlAI control;
    private ResultMessenger results;

    public List<PlayerInput> input1 = new List<PlayerInput>();
    public int index;
    public bool playing = true;



    void Awake()
    {
        control = FindObjectOfType<ControlAI>();
        results = FindObjectOfType<ResultMessenger>();
    }

    void Start()
    {
        index = 0;
    }

    void Update()
    {
        if (playing)
        {
            // as long as we're not at the end of the input list, keep running through
            if (index + 3 < input1.Count)
            {
                // Runs only when at least four entries remain. For example, with 6 entries,
                // entries 0–3 play in one frame and entries 4 and 5 are never applied.
                control.SetInput(input1[index].controlType, input1[index].inputValue);
                index++;
                control.SetInput(input1[index].controlType, input1[index].inputValue);
                index++;
                control.SetInput(input1[index].controlType, input1[index].inputValue);
                index++;
                control.SetInput(input1[index].controlType, input1[index].inputValue);

                index++;
            }

        }
    }

    public void SetDrone(GameObject go)
    {
        control = go.GetComponent<ControlAI>();
    }


}
