using UnityEngine;

public class PIDController : MonoBehaviour 
{
	[Range(0f, 10f)]
	public float proportion;
	[Range(0f, 10f)]
	public float integral;
	[Range(0f, 10f)]
	public float derivative;
	public float target = 1f;
	private float totalError;
	private float previousInput;

    public bool reset;

    /// <summary>
    /// Computes one PID step per fixed step: clamped error times proportion, plus accumulated
    /// integral, minus derivative of the input's change.
    /// </summary>
    public float Evaluate(float input, float maximumError) 
	{
        // Setting reset, for example from the Inspector, clears the state on the next call.
        if (reset)
        {
            Reset();
            reset = false;
        }

		float error = Mathf.Clamp(target-input, -maximumError, maximumError);
		// Dividing by fixedDeltaTime assumes one call per FixedUpdate.
		float rateOfChange = (input-previousInput) / Time.fixedDeltaTime;
		// The integral gain is applied while accumulating, so changing it does not rescale the
		// past sum.
		totalError += error * Time.fixedDeltaTime * integral;
		previousInput = input;
		return proportion*error + totalError - derivative*rateOfChange;
	}
	
	public void Reset()
	{
		totalError = 0f;
		previousInput = 0f;
	}
}
