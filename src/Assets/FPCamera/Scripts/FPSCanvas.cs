/*
 * Marks its object to survive scene loads, repeating the call every frame.
 */
using UnityEngine;

public class FPSCanvas : MonoBehaviour
{
  void Update()
  {
    DontDestroyOnLoad(gameObject);
  }
}
