/*
 * Cycles through a camera list on click, leaving only the current one active. At start it appends
 * the first-person camera from a Control component in the scene, if one exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CycleCamera : MonoBehaviour, IPointerClickHandler {
  public List<Camera> cameras;
  private int current;

  private void Start() {
    Control control = FindObjectOfType<Control>();
    if(control != null && control.firstPersonCamera != null) {
      cameras.Add(control.firstPersonCamera);
    }
    current = 0;
    EnableCurrentCamera();
  }

  public void OnPointerClick(PointerEventData eventData) {
    // Wraps back to the first camera, so with three cameras index 2 goes to 0.
    current = (current + 1) % cameras.Count;
    EnableCurrentCamera();
  }

  private void EnableCurrentCamera() {
    for(int i = 0; i < cameras.Count; ++i) {
      cameras[i].gameObject.SetActive(i == current);
    }
  }
}
