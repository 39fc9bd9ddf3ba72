/*
 * Marks this object to survive scene loads, repeating the call every frame.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour
{
    void Update()
    {
        DontDestroyOnLoad(gameObject);
    }
}
