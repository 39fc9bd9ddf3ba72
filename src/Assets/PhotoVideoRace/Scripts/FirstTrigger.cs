/*
 * When a Drone-tagged collider enters, sets lapCount on the scene's ResultMessenger and
 * deactivates this object delay seconds later.
 */
using System.Collections;
using UnityEngine;

public class FirstTrigger : MonoBehaviour
{
  public float delay;

  void OnTriggerEnter(Collider col)
  {
    if (col.gameObject.tag == "Drone")
    {
      StartCoroutine(Delay());
      FindObjectOfType<ResultMessenger>().lapCount = true;
    }
  }

  IEnumerator Delay()
  {
    yield return new WaitForSeconds(delay);
    gameObject.SetActive(false);
  }
}
