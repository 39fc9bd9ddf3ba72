/*
 * Component holding three-element gyro and delta arrays, plus a Loop method.
 */
using UnityEngine;

public class PIDMultiWii : MonoBehaviour {

    short[] lastGyro = new short[3];
    int[] delta1 = new int[3], delta2 = new int[3];

    internal void Loop(ref Vector4 outputs, float time) {
    }
}
