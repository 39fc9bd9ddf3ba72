/*
 * Turns the drones list into a row of selection buttons and keeps the dolly target, the stats
 * canvas and the button highlight in step with the chosen drone. Start fills the buttons already
 * held in button, in list order. It wires each click to the grid and to SelectDrone by name.
 * Update steps the selection left or right from the horizontal axis. Each selection finds its
 * button by GameObject name, which Start sets from the drone's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DroneCarousel : MonoBehaviour
{
    public Dolly dolly;
    public List<DroneDisplayName> drones;

    public DroneSelector selectionGrid;
    public DroneSelectButton buttonTemplate;
    public RectTransform blankTemplate;
    public DroneSelectButton[] button;

    private float selectionAxis;
    public float distanceToFront = 1;

    void Start()
    {
        int count = 0;

        foreach (DroneDisplayName drone in drones)
        {
            // Buttons are not created here. button must already hold at least as many entries as
            // drones, since the n-th drone always uses the n-th button.
            button[count].name = drone.name;
            button[count].SetName(drone.displayName.ToUpper());
            button[count].transform.SetParent(selectionGrid.transform);
            button[count].transform.localScale = Vector3.one;
            button[count].onClick.AddListener(
                  (droneButton) =>
                  {
                      selectionGrid.Select(droneButton);
                      SelectDrone(droneButton.name);
                  });
            count++;
        }
    }

    void Update()
    {
        float gamepad = Input.GetAxis("Horizontal");
        // Steps once per push: the move happens on the frame the axis returns to zero after being
        // negative or positive, not while it is held. The index is the floor of the dolly target,
        // clamped to the list. For example, target 2.6 stepping left gives 1, and stepping left at
        // 0 stays 0.
        if (selectionAxis < 0 && gamepad == 0)
        {
            SelectDrone(Mathf.Max(0, Mathf.FloorToInt(dolly.controller.target) - 1));
        }
        else if (selectionAxis > 0 && gamepad == 0)
        {
            SelectDrone(Mathf.Min(drones.Count - 1, Mathf.FloorToInt(dolly.controller.target) + 1));
        }
        selectionAxis = gamepad;
    }

    private void AddSpace()
    {
        RectTransform space = Instantiate<RectTransform>(blankTemplate);
        space.name = "Space";
        space.SetParent(selectionGrid.transform);
    }

    internal void SelectDrone(string droneName)
    {
        // FindIndex gives -1 for an unknown name. Then the dolly and stats are left as they are,
        // but the loop below still clears every button's highlight.
        int index = drones.FindIndex(theDrone => theDrone.name == droneName);

        if (index >= 0)
        {
            dolly.controller.target = index;
        }

        DroneSelectionCanvas ds = FindObjectOfType<DroneSelectionCanvas>();

        if (index >= 0)
        {
            ds.SwapStats(index);
        }


        // Highight the button that is selected
        DroneSelectButton[] buttons = FindObjectsOfType<DroneSelectButton>();
        foreach (DroneSelectButton button in buttons)
        {
            if (button.name == droneName)
            {
                button.SetSelected(true);

                button.GetComponent<ConnectToButtons>().LetConnectWithEachOtherFromSwipe(); 
            }
            else
            {
                button.SetSelected(false);
            }
        }
    }

    internal void SelectDrone(int index)
    {
        // There is no bounds check here; the Update callers clamp index to 0..Count-1 first.
        dolly.controller.target = index;
        selectionGrid.SelectByName(drones[index].name);

        // Highight the button that is selected
        DroneSelectButton[] buttons = FindObjectsOfType<DroneSelectButton>();
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].name == drones[index].name)
            {
                buttons[i].SetSelected(true);

                buttons[i].GetComponent<ConnectToButtons>().LetConnectWithEachOtherFromSwipe();
            }
            else
            {
                buttons[i].SetSelected(false);
            }
        }
    }
}
