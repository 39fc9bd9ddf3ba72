/*
 * Plots how the roll loop of the Control copter follows a target curve, redrawn into a 512x512
 * texture on a RawImage every 0.1 s. Start disables Control and makes its body kinematic, so only
 * this script steps the copter. Each redraw resets the copter, sets a fixed thrust and simulates
 * the whole visible time span in fixedDeltaTime steps. It draws the gyroscope roll response in
 * green and the target curve in red.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigurePID : MonoBehaviour
{
	public RawImage image;
	public Vector2 range = Vector2.one;
	public Vector2 offset = Vector2.zero;
	private Control copter;
	public AnimationCurve targetOverTime = new AnimationCurve();
	private readonly int size = 512;
	private Texture2D graph;

	private void Start ()
	{
		this.copter = UnityEngine.Object.FindObjectOfType<Control>();
		this.copter.enabled = false;
		this.copter.physics.isKinematic = true;
		this.graph = new Texture2D(this.size, this.size);
		this.image.texture = this.graph;
		this.InvokeRepeating("UpdateGraph", 0.1f, 0.1f);
	}

	/// <summary>
	/// Maps a (time, value) pair to pixels: divide by range (each axis clamped to at least 1),
	/// scale by size, add offset. With range (2,1), offset 0 and point (1, 0.5) the result is (256,
	/// 256).
	/// </summary>
	private Vector2 GraphPoint(Vector2 point)
	{
		Vector2 scale = Vector2.Max(this.range, Vector2.one);
		return new Vector2(Mathf.RoundToInt(point.x * this.size / scale.x + this.offset.x), Mathf.RoundToInt(point.y * this.size / scale.y + this.offset.y));
	}

	/// <summary>
	/// Turns a pixel x back into time using range.x directly; for example x 256 with range.x 2 and
	/// offset 0 gives 1.
	/// </summary>
	private float TimeForGraph(Vector2 point)
	{
		return (point.x - this.offset.x) * (this.range.x / this.size);
	}

	private void UpdateGraph()
	{
		using (TexturePen texturePen = new TexturePen(this.graph))
		{
			float time = this.TimeForGraph(Vector2.zero);
			float endTime = this.TimeForGraph(Vector2.right * this.size);
			texturePen.Clear(Color.black);
			this.copter.Reset();
			this.copter.SetInput(ControlType.Thrust, 1500f);
			float angularVelocity = this.targetOverTime.Evaluate(time);
			Vector2 start = this.GraphPoint(new Vector2(time, angularVelocity));
			Vector2 targetStart = start;
			while (time < endTime)
			{
				float target = this.targetOverTime.Evaluate(time);
				// Maps ten times the target over ±maxTilt onto a roll input of -500 to 500, so a
				// target of 0 gives 0 and a target of maxTilt/10 gives 500.
				this.copter.SetInput(ControlType.Roll, Mathf.Lerp(-500f, 500f, Mathf.InverseLerp(-this.copter.maxTilt, this.copter.maxTilt, target * 10f)));
				this.copter.Simulate(Time.fixedDeltaTime);
				Vector3 force;
				Vector3 torque;
				this.copter.ResultantRotorForceTorque(out force, out torque);
				// Integrates roll torque into angular velocity by hand and writes it back into the
				// body before the next step.
				angularVelocity += torque.z * Time.fixedDeltaTime;
				this.copter.physics.angularVelocity = new Vector3(0.0f, 0.0f, angularVelocity);
				// The gyroscope roll rate is divided by 4 before plotting.
				Vector2 responsePoint = this.GraphPoint(new Vector2(time, this.copter.gyroscope.GetRollVelocity() / 4f));
				texturePen.SetPen(Color.green);
				texturePen.DrawLine(start, responsePoint);
				start = responsePoint;
				Vector2 graphPoint = this.GraphPoint(new Vector2(time, this.targetOverTime.Evaluate(time)));
				texturePen.SetPen(Color.red);
				texturePen.DrawLine(targetStart, graphPoint);
				targetStart = graphPoint;
				time += Time.fixedDeltaTime;
			}
		}
	}
}
