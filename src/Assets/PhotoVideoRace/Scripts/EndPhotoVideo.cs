/*
 * Shows the results through the scene's PhotoController when a Drone-tagged collider enters,
 * provided canLandToEnd is set.
 */
using UnityEngine;

public class EndPhotoVideo : MonoBehaviour
{
  PhotoController photoController;
  public bool canLandToEnd;

  void Start()
  {
    photoController = FindObjectOfType<PhotoController>();
  }

  void OnTriggerEnter(Collider col)
  {
    if (col.gameObject.tag == "Drone")
    {
      if (canLandToEnd)
      {
        photoController.GoToResults();
      }
    }
  }
}
