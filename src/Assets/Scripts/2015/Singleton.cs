using UnityEngine;

// The one T in the app: found in the scene, or made on its own object that is kept across scene loads.
public static class Singleton<T> where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T> ();
            }
            if (instance == null)
            {
                GameObject owner = new GameObject (typeof (T).Name);
                Object.DontDestroyOnLoad (owner);
                instance = owner.AddComponent<T> ();
            }
            return instance;
        }
    }
}
