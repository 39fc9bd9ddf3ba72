/*
 * Drives the drone selection menu. Choosing a button stores its name in the shared
 * DroneSelect.selection, updates the label and highlights, toggles the guard button, resets the
 * menu spins and plays a sound. Submit or LoadScene copies the selection to LastSelectedDrone,
 * fades out and, after one second, loads the Loading scene with SelectChallenge set as next. Start
 * must run first, because Select and FadeOut use the audio source, swipeSelect and fade that it
 * caches.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class DroneSelector : MonoBehaviour
{
  public Text           droneName;
  public Connector      connector;
  public RectTransform  rectTransform;
  public RectTransform  selectionBox;

  AudioSource audio;
  public AudioClip[]    clips;
  SwipeSelect swipeSelect;
  MenuSpin    menuSpin;
  FadeInOut   fade;
  Vector3[]   corners = new Vector3[4];

  void Start()
  {
    audio        = gameObject.GetComponent<AudioSource>();
    swipeSelect  = FindObjectOfType<SwipeSelect>();
    menuSpin     = FindObjectOfType<MenuSpin>();
    fade         = FindObjectOfType<FadeInOut>();
  }

  /// <summary>
  /// The string is stored even when no child has that name; in that case nothing is highlighted.
  /// </summary>
  public void SelectDefault(string s)
  {
    DroneSelect.selection = s;
    SelectByName(DroneSelect.selection);
  }

  internal void Select(DroneSelectButton selected)
  {
    selected.rectTransform.GetWorldCorners(corners);
    Vector2 selectedCenter = (corners[2] + corners[3]) * 0.5f;
    selectionBox.GetWorldCorners(corners);
    Vector2 selectionCenter = (corners[0] + corners[1]) * 0.5f;
    rectTransform.GetWorldCorners(corners);
    droneName.text = selected.display.text;
    DroneSelect.selection = selected.name;

    // Only the chosen button is marked selected; every other child button is cleared.
    foreach (DroneSelectButton button in GetComponentsInChildren<DroneSelectButton>())
    {
      button.SetSelected(button == selected);
    }

    // HoverRacer uses DroneSelectionCanvas and GuardToggleButton directly, while other choices
    // touch the toggle only if one exists.
    if (DroneSelect.selection == "HoverRacer")
    {
      DroneSelectionCanvas droneCanvas = FindObjectOfType<DroneSelectionCanvas>();
      droneCanvas.guardsButton.SetActive(true);
      FindObjectOfType<GuardToggleButton>().ChangeButtonType(false);
    }
    else
    {
      if (FindObjectOfType<GuardToggleButton>() != null)
      {
        FindObjectOfType<GuardToggleButton>().ChangeButtonType(true);
      }
    }

    // Every MenuSpin is reset and every SpinProps is set spinning for the new pick.
    swipeSelect.manualMode = false;
    MenuSpin[] menuSpins = FindObjectsOfType<MenuSpin>();
    foreach (MenuSpin menu in menuSpins)
    {
      menu.ResetDroneSpin();
    }
    SpinProps[] spinProps = FindObjectsOfType<SpinProps >();
    foreach (SpinProps props in spinProps)
    {
      props.pSpin = true;
    }

    // clips needs at least two entries: index 0 is played here and index 1 when fading out.
    audio.PlayOneShot(clips[0], 1);
  }

  void Update()
  {
    if (Input.GetButtonUp("Submit"))
    {
      LoadScene();
    }
  }
  public void LoadScene()
  {
    LastSelectedDrone.SetCurrentDrone = DroneSelect.selection;
    Debug.Log("Set drone to: " + LastSelectedDrone.SetCurrentDrone + " Trying to set: " + DroneSelect.selection);
    StartCoroutine(FadeOut());
  }
  internal void SelectByName(string drone)
  {
    Transform child = transform.Find(drone);
    if (child != null)
    {
      DroneSelectButton selected = child.GetComponent<DroneSelectButton>();
      if (selected != null)
      {
        Select(selected);
      }
    }
  }
  System.Collections.IEnumerator FadeOut()
  {
    fade.fadeOut = true;
    audio.PlayOneShot(clips[1], 1);
    // The one-second wait lets the fade and sound play; LoadLevel.next is set before the async
    // load begins.
    yield return new WaitForSeconds(1);
    LoadLevel.next = "SelectChallenge";
    SceneManager.LoadSceneAsync("Loading");
  }
}
