/*
 * Exposes a Play method on a component; calling it does nothing.
 */
using UnityEngine;

public class MovieTexturePlayer : MonoBehaviour
{
    public void Play()
    {
    }
}
