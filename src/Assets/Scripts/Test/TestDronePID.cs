/*
 * Spawns a copy of the drone prefab under this object in manual mode and exercises one control
 * axis chosen by pidSelect. Awake sets the graph range and picks the matching input curve. Each
 * physics step then loops through that curve, feeds its value to the drone and plots up to three
 * series: the setpoint, the measured response and the controller output for that axis. Thrust
 * differs: the curve sets a target height, and only setpoint and height are plotted. FixedUpdate
 * relies on Awake having set inputCurve.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestDronePID : MonoBehaviour {
    public Camera camera;
    public GraphInput graph;
    public Control prefab;
    public AnimationCurve pitchCurve;
    public AnimationCurve rollCurve;
    public AnimationCurve yawCurve;
    public AnimationCurve altitudeCurve;
    public ControlType pidSelect = ControlType.Roll;
    private AnimationCurve inputCurve;
    private Control copter;

    private void Awake () {
        copter = Instantiate (prefab);
        copter.transform.SetParent (transform);
        copter.transform.position = transform.position;
        copter.transform.rotation = transform.rotation;
        copter.transform.localScale = Vector3.one;
        copter.manualMode = true;
        // With maxTilt at 500, the plotted roll and pitch setpoint is simply input times 0.1, so a
        // curve value of 300 plots as 30.
        copter.maxTilt = 500;
        copter.enabled = true;
        switch (pidSelect) {
            case ControlType.Roll:
                graph.minimum = -60;
                graph.maximum = 60;
                inputCurve = rollCurve;
                break;
            case ControlType.Pitch:
                graph.minimum = -60;
                graph.maximum = 60;
                inputCurve = pitchCurve;
                break;
            case ControlType.Yaw:
                graph.minimum = -120;
                graph.maximum = 120;
                inputCurve = yawCurve;
                break;
            case ControlType.Thrust:
                graph.minimum = 0;
                graph.maximum = 300;
                inputCurve = altitudeCurve;
                // After AutoLaunch the drone is moved to the world origin, so its plotted height
                // starts from zero.
                copter.AutoLaunch ();
                copter.transform.position = Vector3.zero;
                break;
        }
    }

    private float time = 0;

    private void FixedUpdate () {
        // Wraps time at the last key's time. If that key is at 4 s, a step to 4.02 gives 0.02 and
        // the curve restarts. The curve needs at least one key.
        time = Mathf.Repeat (
            time + Time.deltaTime,
            inputCurve.keys[inputCurve.length - 1].time);
        var input = inputCurve.Evaluate (time);
        var list = new List<float> ();
        switch (pidSelect) {
            case ControlType.Roll:
                // Thrust is held at 1500 every step, so only the tested axis changes.
                copter.SetInput (ControlType.Thrust, 1500);
                copter.SetInput (pidSelect, input);
                list.Add (input / 500 * copter.maxTilt * 0.1f);
                list.Add (copter.inertialMeasurementUnit.GetRollInclination ());
                list.Add (copter.outputs.y);
                break;
            case ControlType.Pitch:
                copter.SetInput (ControlType.Thrust, 1500);
                copter.SetInput (pidSelect, input);
                list.Add (input / 500 * copter.maxTilt * 0.1f);
                list.Add (copter.inertialMeasurementUnit.GetPitchInclination ());
                list.Add (copter.outputs.z);
                break;
            case ControlType.Yaw:
                copter.SetInput (ControlType.Thrust, 1500);
                copter.SetInput (pidSelect, input);
                list.Add (input / 500 * copter.maxTurnDegrees * 0.5f);
                var yaw = copter.transform.rotation.eulerAngles.y;
                // Euler y runs from 0 to 360. Folding it to -180..180 makes 350 plot as -10, which
                // fits the ±120 graph range.
                if (yaw > 180)
                    yaw -= 360;
                list.Add (yaw);
                list.Add (copter.outputs.w);
                break;
            case ControlType.Thrust:
                // The curve is in hundredths of a unit, so 150 asks for 1.5. The height is scaled
                // by 100 so both series share the 0..300 graph.
                copter.targetHeight = input / 100;
                list.Add (input);
                list.Add (copter.transform.position.y * 100);
                break;
        }
        graph.UpdateValues (list.ToArray ());
    }
}
