/*
 * Turns pointer input on a UI rectangle into drone selection on a carousel. Horizontal drags move
 * the dolly controller's target, and when the drag ends the target snaps to the nearest drone
 * index, which selects that drone and updates its stats, name label, connections, button, the
 * static DroneSelect.selection and the model scale. A short press with no drag instead toggles
 * manual mode. Manual mode stops drags from moving or selecting and halts every cached SpinProps;
 * leaving it restarts them and resets each MenuSpin. tapTimer links these paths: pointer down
 * zeroes it, Update grows it while held, and any drag sets it past the tap limit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwipeSelect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public RectTransform rectangle;

    public Dolly dolly;
    public DroneCarousel carousel;

    float tapTimer = 0;
    bool down;

    public bool manualMode;

    SpinProps[] spinProps;

    DroneSelectionCanvas droneSelectionCanvas;

    public Text droneName;

    ConnectToButtons connect;

    public GameObject[] buttons;

    SetScale setScale;

    void Start()
    {
        // These are gathered once in Start, so SpinProps created later are not toggled by
        // ModeSwitch.
        spinProps = FindObjectsOfType<SpinProps>();
        droneSelectionCanvas = FindObjectOfType<DroneSelectionCanvas>();
        connect = FindObjectOfType<ConnectToButtons>();
        setScale = FindObjectOfType<SetScale>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!manualMode)
        {
            Vector3 delta = rectangle.InverseTransformVector(eventData.delta);
            // Dragging across the full rectangle width moves the target by 2 drones, and dragging
            // right lowers it; e.g. a 200 unit drag on an 800 wide rect subtracts .5.
            dolly.controller.target -= delta.x / rectangle.rect.width * 2;
        }
        // Setting the timer to 1 marks the gesture as a drag, so OnPointerUp will not treat it as
        // a tap.
        tapTimer = 1;
    }


    public void OnEndDrag(PointerEventData eventData)
    {
        if (!manualMode)
        {
            // Clamping before rounding keeps the index valid: a target of 2.6 gives 3, and -0.4
            // gives 0.
            int i = Mathf.RoundToInt(Mathf.Clamp(dolly.controller.target, 0, carousel.drones.Count - 1));
            carousel.SelectDrone(i);
            droneSelectionCanvas.SwapStats(i);

            // Indices 0 to 5 each set their own label, selection string and scale; any higher
            // index only selects the drone and swaps stats.
            switch (i)
            {
                case 0:
                    droneName.text = "NANO";
                    connect.LetConnectWithEachOther(0);
                    buttons[0].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "Nano";
                    setScale.ChangeSize();
                    break;

                case 1:
                    droneName.text = "VIDEO STUNT";
                    connect.LetConnectWithEachOther(1);
                    buttons[1].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "MiniVideo";
                    setScale.RevertSize();
                    break;

                case 2:
                    droneName.text = "STUNT";
                    connect.LetConnectWithEachOther(2);
                    buttons[2].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "Stunt";
                    setScale.ChangeSize();
                    break;

                case 3:
                    droneName.text = "STREAMING VIDEO";
                    connect.LetConnectWithEachOther(3);
                    buttons[3].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "WifiVideoStreaming";
                    setScale.RevertSize();
                    break;

                case 4:
                    droneName.text = "PRO VIDEO";
                    connect.LetConnectWithEachOther(4);
                    buttons[4].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "ProVideoSeries";
                    setScale.RevertSize();
                    break;

                case 5:
                    droneName.text = "HOVER RACER";
                    connect.LetConnectWithEachOther(5);
                    buttons[5].GetComponent<DroneSelectButton>().ForceClick();
                    DroneSelect.selection = "HoverRacer";
                    setScale.RevertSize();
                    break;
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        tapTimer = 0;
        down = true;

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        down = false;

        // Only a release within .25 seconds of the press, with no drag in between, counts as a
        // tap.
        if (tapTimer < .25f) ModeSwitch();
    }


    void Update()
    {
        // The timer only advances while the pointer is held down.
        if (down) tapTimer += 1 * Time.deltaTime;
    }

    void ModeSwitch()
    {
        manualMode = !manualMode;

        if (manualMode)
        {
            foreach (SpinProps spin in spinProps)
            {
                spin.pSpin = false;
            }
        }
        else
        {
            foreach (SpinProps spin in spinProps)
            {
                spin.pSpin = true;
            }
        }

        // On leaving manual mode, MenuSpin objects are looked up fresh and each has its drone spin
        // reset.
        if (!manualMode)
        {
            MenuSpin[] menuSpin = FindObjectsOfType<MenuSpin>();
            foreach (MenuSpin spin in menuSpin)
            {

                spin.ResetDroneSpin();
            }
        }

    }
}
