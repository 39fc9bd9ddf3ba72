/*
 * Sends PhotoController to the results when a Drone-tagged collider enters, but only while the
 * scene's GhostFollow reports canLand.
 */
using UnityEngine;

public class EndCCGhost : MonoBehaviour
{
  GhostFollow ghostFollow;
  PhotoController photoController;

  void Start()
  {
    ghostFollow = FindObjectOfType<GhostFollow>();
    photoController = FindObjectOfType<PhotoController>();
  }

  void OnTriggerEnter(Collider col)
  {
    if (col.gameObject.tag == "Drone")
    {
      if (ghostFollow.canLand)
      {
        photoController.GoToResults();
      }
    }
  }
}
