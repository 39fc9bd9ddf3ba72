/*
 * Runs a timed flip or barrel roll on the Control component by switching itself on and off.
 * DoStunt stores the stunt type and enables the component, which makes OnEnable start the
 * performStunt coroutine. The coroutine pushes pitch (flip) or roll (barrel roll) one way at full
 * strength for the set time, then the opposite way for the same time, then disables itself.
 * OnDisable stops the coroutine and zeroes both overrides, so a finished or interrupted stunt
 * leaves no pitch or roll override behind.
 */
using UnityEngine;
using System.Collections;

public class Stunt : MonoBehaviour
{
    public enum Type
    {
        Flip,
        BarrelRoll,
    }

    Control copter;

    Type type = Type.BarrelRoll;

    public float flipStrength = 80;
    public float rollStrength = 160;
    public float flipTime = .2f;
    public float rollTime = .2f;

    void Awake()
    {
        copter = GetComponent<Control>();
    }

    /// <summary>
    /// A request is ignored while a stunt is running, because the component stays enabled until the
    /// coroutine ends.
    /// </summary>
    internal void DoStunt(Type type)
    {
        if (!enabled)
        {
            this.type = type;
            enabled = true;
        }
    }

    void OnEnable()
    {
        StartCoroutine("performStunt");
    }

    void OnDisable()
    {
        // Stopping by the same string name is what matches the coroutine started by name in
        // OnEnable.
        StopCoroutine("performStunt");
        copter.OverrideControl(ControlType.Pitch, 0f);
        copter.OverrideControl(ControlType.Roll, 0f);
    }

    IEnumerator performStunt()
    {
        var duration = 0f;
        switch (type)
        {
            case Type.Flip:
                duration = flipTime;
                break;
            case Type.BarrelRoll:
                duration = rollTime;
                break;
        }

        // Example: with flipTime .2 at about 60 frames per second, each phase holds its override
        // for roughly 12 frames.
        var time = duration;

        while (time > 0f)
        {
            switch (type)
            {
                case Type.Flip:
                    copter.OverrideControl(ControlType.Pitch, flipStrength);
                    break;
                case Type.BarrelRoll:
                    copter.OverrideControl(ControlType.Roll, rollStrength);
                    break;
            }
            yield return null;
            time -= Time.deltaTime;
        }

        // The second phase runs for the same duration at the negated strength, so it pushes back
        // against the first phase.
        time = duration;

        while (time > 0f)
        {
            switch (type)
            {
                case Type.Flip:
                    copter.OverrideControl(ControlType.Pitch, -flipStrength);
                    break;
                case Type.BarrelRoll:
                    copter.OverrideControl(ControlType.Roll, -rollStrength);
                    break;
            }
            yield return null;
            time -= Time.deltaTime;
        }


        // Disabling triggers OnDisable, which clears the pitch and roll overrides.
        enabled = false;
    }
}
