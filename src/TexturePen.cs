using System;
using UnityEngine;

// Draws into a Texture2D; the drawing is applied to the texture on Dispose.
public class TexturePen : IDisposable {

    Texture2D texture;
    Color pen = Color.white;

    public TexturePen(Texture2D texture) {
        this.texture = texture;
    }

    public void Clear(Color colour) {
        for (int x = 0; x < texture.width; x++)
            ClearColumn(x, colour);
    }

    // x wraps around the width, as a scrolling graph does.
    public void ClearColumn(int x, Color colour) {
        x = (int)Mathf.Repeat(x, texture.width);
        for (int y = 0; y < texture.height; y++)
            texture.SetPixel(x, y, colour);
    }

    public void SetPen(Color colour) {
        pen = colour;
    }

    // Bresenham line; points outside the texture are left out.
    public void DrawLine(Vector2 from, Vector2 to) {
        int x0 = Mathf.RoundToInt(from.x), y0 = Mathf.RoundToInt(from.y);
        int x1 = Mathf.RoundToInt(to.x), y1 = Mathf.RoundToInt(to.y);
        int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
        int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
        int error = dx + dy;
        while (true) {
            if (x0 >= 0 && x0 < texture.width && y0 >= 0 && y0 < texture.height)
                texture.SetPixel(x0, y0, pen);
            if (x0 == x1 && y0 == y1)
                break;
            int e2 = 2 * error;
            if (e2 >= dy) {
                error += dy;
                x0 += sx;
            }
            if (e2 <= dx) {
                error += dx;
                y0 += sy;
            }
        }
    }

    public void Dispose() {
        texture.Apply();
    }
}
