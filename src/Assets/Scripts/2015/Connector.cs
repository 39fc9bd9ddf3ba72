/*
 * Lays out an elbow-shaped connector between two screen points. A horizontal segment runs from
 * start to x = middle, a vertical segment stands there, and a second horizontal segment runs on to
 * end, with dots at both ends.
 */
using UnityEngine;

public class Connector : MonoBehaviour
{
    public Canvas canvas;

    public RectTransform startDot;
    public RectTransform fromLine;
    public RectTransform vertical;
    public RectTransform toLine;
    public RectTransform endDot;

    private float lineWidth = 5f;

    internal void Connect(Vector2 start, float middle, Vector2 end)
    {
        startDot.position = start;
        fromLine.position = new Vector2((start.x + middle) * 0.5f, start.y);
        // Each segment is centered on its midpoint. Positions are in screen pixels but sizeDelta
        // is in canvas units, so lengths are divided by scaleFactor, and lineWidth is added so
        // segments overlap at the corners. For example, start.x 100, middle 300 and scaleFactor 2
        // give a width of 105.
        fromLine.sizeDelta = new Vector2((middle - start.x) / canvas.scaleFactor + lineWidth, lineWidth);
        toLine.position = new Vector2((middle + end.x) * 0.5f, end.y);
        toLine.sizeDelta = new Vector2((end.x - middle) / canvas.scaleFactor + lineWidth, lineWidth);
        vertical.position = new Vector2(middle, (start.y + end.y) * 0.5f);
        vertical.sizeDelta = new Vector2(lineWidth, Mathf.Abs(end.y - start.y) / canvas.scaleFactor + lineWidth);
        endDot.position = end;
    }
}
