/*
 * Component whose Start and Update bodies are empty, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;   

public class CaptureVideo : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
