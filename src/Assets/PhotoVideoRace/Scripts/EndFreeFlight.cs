/*
 * Loads the scene named by level when any collider enters this trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndFreeFlight : MonoBehaviour
{
  public string level;

  void OnTriggerEnter(Collider collider)
  {
    {
      SceneManager.LoadScene(level);
    }

  }
}
