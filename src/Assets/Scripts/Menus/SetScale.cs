using UnityEngine;

// Scales its object up while a small drone (Nano, Stunt) is selected.
public class SetScale : MonoBehaviour
{
    public float scale = 1.5f;

    Vector3 originalScale;

    void Awake()
    {
        originalScale = transform.localScale;
    }

    public void ChangeSize()
    {
        transform.localScale = originalScale * scale;
    }

    public void RevertSize()
    {
        transform.localScale = originalScale;
    }
}
