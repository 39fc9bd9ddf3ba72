using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GraphInput : MonoBehaviour {

    public RawImage image;

    public float minimum;
    public float maximum;
    
    public GraphKey key;
    public GraphKey.KeyValue[] inputs;

    Texture2D graph;
    int scroll;
    Rect uvRect;
    float[] previous;

    void Start() {
        // Create and associate texture.
        graph = new Texture2D(512, 512);
        graph.filterMode = FilterMode.Trilinear;
        using (TexturePen pen = new TexturePen(graph))
            pen.Clear(Color.clear);
        image.texture = graph;
        uvRect = image.uvRect;

        // Create blank key
        if (key != null)
            foreach (GraphKey.KeyValue input in inputs)
                key.AddEntry(input);
    }

    internal void UpdateValues(float[] signals) {

        // Determine horizontal and vertical resolution.
        int width = graph.width;
        int height = graph.height;

        // Map lines to uvRect space.
        List<float> points = new List<float>(signals).ConvertAll(signal => Mathf.Round(Mathf.InverseLerp(minimum, maximum, signal) * height));

        using (TexturePen pen = new TexturePen(graph)) {
            // Reset scrolling gap.
            pen.ClearColumn(scroll + 2, Color.clear);

            // Wait until we have two data points to connect.
            if (previous != null)
                for (int i = 0, j = Mathf.Min(points.Count, inputs.Length, previous.Length); i < j; i++) {
                    pen.SetPen(inputs[i].colour);
                    pen.DrawLine(new Vector2(scroll, previous[i]), new Vector3(scroll + 1, points[i]));
                }
        }

        // Advance scroll position.
        scroll++;
        if (scroll == width)
            scroll = 0;
        uvRect.x = (float)scroll / width;
        image.uvRect = uvRect;

        // Store points for next update.
        previous = points.ToArray();

    }
}
