/*
 * Both loaders return without reading anything: one gives an empty list of textures, the other
 * gives null.
 */
using UnityEngine;

public class PhotoAndVideoManager : MonoBehaviour
{
    public static System.Collections.Generic.List<Texture2D> LoadPhotosFromSD()
    {
        return new System.Collections.Generic.List<Texture2D>();
    }

    public static Texture2D LoadPhotoFromSD()
    {
        return null;
    }
}
