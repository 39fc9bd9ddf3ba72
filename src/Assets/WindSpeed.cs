using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WindSpeed : MonoBehaviour
{
    public Text windSpeedText;
    float speed;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine("ChangeSpeed");
    }

    // Update is called once per frame
    void Update()
    {
        windSpeedText.text = speed.ToString("N1");
    }

    IEnumerator ChangeSpeed()
    {
        speed = Random.Range(0.1f, 0.5f);
        yield return new WaitForSeconds(2f);
        StartCoroutine("ChangeSpeed");

    }
}
