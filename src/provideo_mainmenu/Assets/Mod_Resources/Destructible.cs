/*
 * Wraps a value with a cleanup callback that Dispose passes it to, so a using block runs the
 * cleanup on exit; DestructibleObj uses UnityEngine.Object.Destroy as that callback.
 */
using UnityEngine;
using System;

public class Destructible<T> : IDisposable
{
    protected T m_Object;
    protected OnDestroy m_OnDestroy;

    public Destructible(T obj, OnDestroy onDestroy)
    {
        m_Object = obj;
        m_OnDestroy = onDestroy;
    }

    public void Dispose()
    {
        m_OnDestroy(m_Object);
    }

    /// <summary>
    /// Lets the wrapper be used wherever the wrapped value is expected.
    /// </summary>
    public static implicit operator T(Destructible<T> t)
    {
        return t.m_Object;
    }

    public delegate void OnDestroy(T obj);
}

public class DestructibleObj : Destructible<UnityEngine.Object>
{
    static OnDestroy mw;

    public DestructibleObj(UnityEngine.Object obj) : base(obj, UnityEngine.Object.Destroy) {}

    public static implicit operator UnityEngine.Object(DestructibleObj t)
    {
        return t.m_Object;
    }
}
