/*
 * Rotates a joint's transform about a local axis and models its spin from torque with static and
 * kinetic friction. Callers add torque, UpdateSpin uses it and clears it each step, and
 * CalculateTurn turns spin into an angle change.
 */
using System;
using UnityEngine;

public abstract class SwivelJoint : MonoBehaviour
{
    public Vector3 axis = Vector3.up;

    internal float angle;

    internal abstract void AddTorque(float force);

    internal abstract float GetAngle();

    internal void SetAngle(float newAngle)
    {
        transform.localRotation = Quaternion.AngleAxis(newAngle, axis);
        angle = newAngle;
    }
}

[Serializable]
public class SwivelJointPhysics
{
    public float mass = .01f;
    public float staticFriction = .16f;
    public float kineticFriction = .04f;

    internal float spin;
    internal float torque;

    internal void UpdateSpin(float deltaTime)
    {
        float t = torque;
        var sgnT = Mathf.Sign(t);
        var sgnS = Mathf.Sign(spin);
        var isSpinning = (spin > 0f);
        var isReverseSpinning = (spin < 0f);

        if (isSpinning || isReverseSpinning)
        {
            t = t - Physics.gravity.magnitude*mass*kineticFriction*sgnS;
        }
        else
        {
            // At rest, torque must beat gravity times mass times static friction: 9.81 × 0.01 ×
            // 0.16 ≈ 0.0157, so a torque of 0.02 leaves about 0.0043.
            t = Mathf.Max(0f, Mathf.Abs(t) - Physics.gravity.magnitude*mass*staticFriction)*sgnT;
        }

        if (Mathf.Abs(t) > 0f)
        {
            spin += t/mass*deltaTime;
            // These clamps stop friction from reversing the spin, so a spin that slows to zero
            // stays at rest.
            if (isSpinning)
            {
                spin = Mathf.Max(0f, spin);
            }
            else if (isReverseSpinning)
            {
                spin = Mathf.Min(0f, spin);
            }
        }

        torque = 0f;
    }

    internal float CalculateTurn(float deltaTime)
    {
        return spin*deltaTime;
    }

    internal void AddTorque(float force)
    {
        torque += force;
    }
}
