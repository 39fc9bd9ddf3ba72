/*
 * Declares an empty MonoBehaviour component that has no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConvertToTextMeshPro : MonoBehaviour {
}
