/*
 * Has empty Start and Update methods, so it does nothing at runtime.
 */
using UnityEngine;

public class Flash : MonoBehaviour
{
  void Start()
  {
  }

  void Update()
  {
  }
}
