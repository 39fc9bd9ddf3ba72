/*
 * Adds delegate-based Invoke and CancelInvoke, which pass only the method name, and a GetComponent
 * that fills a cached reference only when it is null.
 */
using System;
using UnityEngine;

public static class MonobehaviourExtensions
{
    public static void Invoke(this MonoBehaviour source, Action action, float time)
    {
        source.Invoke(action.Method.Name, time);
    }

    public static void CancelInvoke(this MonoBehaviour source, Action action)
    {
        source.CancelInvoke(action.Method.Name);
    }

    public static T GetComponent<T>(this Component source, ref T comp)
    {
        if (comp == null)
            comp = source.GetComponent<T>();
        return comp;
    }
}
