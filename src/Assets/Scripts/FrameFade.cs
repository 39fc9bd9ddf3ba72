/*
 * Fades this Image from opaque white beside the Control object to clear at maxDistance.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrameFade : MonoBehaviour
{
  private float alpha;
  private float distance;
  private Control drone;
  public float maxDistance = 30;

  void Start()
  {
    drone = FindObjectOfType<Control>();
  }

  void Update()
  {
    distance = Vector3.Distance(transform.position, drone.transform.position);
    // Alpha is 1 − distance/maxDistance, clamped to 0–1, so 15 units with a maximum of 30 gives
    // 0.5.
    alpha = Mathf.InverseLerp(1, 0, distance / maxDistance);
    GetComponent<Image>().color = new Color(1, 1, 1, alpha);
  }
}
