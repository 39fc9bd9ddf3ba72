/*
 * Turns the object's BoxCollider on only while one of the five named CreepyCastle_C scenes is
 * active, and off in any other scene. Awake caches the collider for Start, and with no collider
 * nothing changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FPCam : MonoBehaviour
{
  BoxCollider collisionBox;

  void Awake()
  {
    collisionBox = gameObject.GetComponent<BoxCollider>();
  }

  void Start()
  {
    if (collisionBox != null)
    {
      if (SceneManager.GetActiveScene().name == "CreepyCastle_C_01"
        || SceneManager.GetActiveScene().name == "CreepyCastle_C_02"
        || SceneManager.GetActiveScene().name == "CreepyCastle_C_03"
        || SceneManager.GetActiveScene().name == "CreepyCastle_C_04"
        || SceneManager.GetActiveScene().name == "CreepyCastle_C_05")
      {
        collisionBox.enabled = true;
      }
      else
      {
        collisionBox.enabled = false;
      }
    }
  }
}
