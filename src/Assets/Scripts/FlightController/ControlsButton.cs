/*
 * On click, activates the controls panel for the connected drone type. The panel is chosen each
 * time the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ControlsButton : MonoBehaviour, IPointerClickHandler {
  public GameObject controls2016;
  public GameObject controlsPro;
  public GameObject controls2017;
  public GameObject controlsGPS;

  private GameObject connectedDroneControls;

  /// <summary>
  /// A type with no case leaves the previous choice, which is null at first, so the click then does
  /// nothing.
  /// </summary>
  void OnEnable() {
    switch (ConnectedDroneType.type) {
      case ConnectedDroneType.EType.Streaming2016:
        connectedDroneControls = controls2016;
        break;
      case ConnectedDroneType.EType.ProSeries:
        connectedDroneControls = controlsPro;
        break;
      case ConnectedDroneType.EType.Streaming2017:
        connectedDroneControls = controls2017;
        break;
      case ConnectedDroneType.EType.StreamingGPS:
        connectedDroneControls = controlsGPS;
        break;
    }
  }

  public void OnPointerClick(PointerEventData eventData) {
    if (connectedDroneControls != null) {
      connectedDroneControls.SetActive(true);
    }
  }
}
