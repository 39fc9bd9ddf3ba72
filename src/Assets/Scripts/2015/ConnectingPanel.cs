/*
 * Shows the connecting panel and blacks out the RawImage whenever its texture looks like one flat
 * colour. Each frame it compares a strided sample of pixels with pixel (0,0), and a missing
 * Texture2D hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectingPanel : MonoBehaviour {

    [SerializeField]
    private RawImage m_RawImage;

    [SerializeField]
    private GameObject m_ConnectingPanel;

    [SerializeField]
    [Range(0, 1)]
    private float m_Accuracy = 0.99f;


    // Update is called once per frame
    void Update()
    {
        Texture2D tex = m_RawImage.texture as Texture2D;
        if (tex == null)
        {
            Debug.Log("Tex is Null");
            m_RawImage.color = Color.white;
            m_ConnectingPanel.SetActive(false);
            return;
        }

        int totalPixelCount = tex.width * tex.height;
        Color firstPixel = tex.GetPixel(0, 0);
        bool isSame = true;

        // Step falls between totalPixelCount and 1, so the loop always ends; accuracy 0 samples
        // only pixel 1.
        int step = (int)Mathf.Lerp(totalPixelCount, 1, m_Accuracy);

        for (int i = 1; i < totalPixelCount; i += step)
        {
            // Turns the flat index into row-major coordinates; with width 512, index 600 gives
            // (88, 1).
            int x = i % tex.width;
            int y = i / tex.width;
            if (firstPixel == tex.GetPixel(x, y))
            {
                firstPixel = tex.GetPixel(x, y);
            }
            else
            {
                isSame = false;
                break;
            }
            Debug.Log(firstPixel);
        }


        // Black and the panel go together with a uniform frame, and white with any pixel that
        // differs.
        m_RawImage.color = isSame ? Color.black : Color.white;

        m_ConnectingPanel.SetActive(isSame);
    }
}
