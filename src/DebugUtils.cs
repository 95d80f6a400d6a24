/*
 * Draws a debug cross at a point: three lines of the given length along the x, y and z axes, each
 * centred on the point.
 */
using UnityEngine;

public class DebugUtils {
    public static void Dummy(Vector3 point, float size, Color color) {
        Debug.DrawLine(point + Vector3.left * size * 0.5f, point + Vector3.right * size * 0.5f, color);
        Debug.DrawLine(point + Vector3.up * size * 0.5f, point + Vector3.down * size * 0.5f, color);
        Debug.DrawLine(point + Vector3.forward * size * 0.5f, point + Vector3.back * size * 0.5f, color);
    }
}
