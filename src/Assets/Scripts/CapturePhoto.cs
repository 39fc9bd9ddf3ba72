/*
 * Empty MonoBehaviour that adds no behaviour beyond being attachable to an object.
 */
using UnityEngine;

public class CapturePhoto : MonoBehaviour
{
}
