/*
 * Keeps a static list of debug drawing callbacks: the first subscription creates one persistent
 * "Dev GUI" object, Ctrl+F12 toggles it, and while it is shown OnGUI calls each callback in order.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class DevGUI : MonoBehaviour
{
    static List<System.Action> s_GUI;
    static DevGUI s_DevGUI;

    public static event System.Action DrawGUI
    {
        add
        {
            // The lock is taken only when the list already exists; AddEvent creates the list on
            // first use.
            if (s_GUI != null)
            {
                lock (s_GUI)
                {
                    AddEvent(value);
                }
            }
            else
            {
                AddEvent(value);
            }
        }
        remove
        {
            lock (s_GUI)
            {
                RemoveEvent(value);
            }
        }
    }

    static void AddEvent(System.Action a)
    {
        if (s_DevGUI == null)
        {
            GameObject obj = new GameObject("Dev GUI");
            s_DevGUI = obj.AddComponent<DevGUI>();
            // DontDestroyOnLoad keeps the host object, and so the drawing, across scene loads.
            GameObject.DontDestroyOnLoad(obj);
        }

        if (s_GUI == null)
        {
            s_GUI = new List<System.Action>();
        }
        s_GUI.Add(a);
    }

    static void RemoveEvent(System.Action a)
    {
        s_GUI.Remove(a);
    }

    bool m_Show;
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.F12))
                m_Show = !m_Show;
        }
    }

    void OnGUI()
    {
        if (!m_Show)
            return;

        if (s_GUI != null && s_GUI.Count > 0)
        {
            int i = 0;
            // A callback that throws is removed and i is not advanced, so the next callback, now
            // at i, still runs this frame.
            while (i < s_GUI.Count)
            {
                try
                {
                    s_GUI[i]();
                    i++;
                } catch
                {
                    s_GUI.RemoveAt(i);
                }
            }
        }
    }
}
