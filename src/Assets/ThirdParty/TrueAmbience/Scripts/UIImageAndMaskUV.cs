/*
 * Scrolls the main texture and the mask of a UI Image or RawImage by writing a four-part "_Offset"
 * vector to its material every LateUpdate: x and y for the main texture, z and w for the mask,
 * each negated. In Animated mode mainUV and maskUV are speeds per second added onto running
 * offsets; in Explicit mode they are used directly as the offsets. Other movement types leave the
 * material alone. Start prefers an Image over a RawImage when both exist and zeroes the offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageAndMaskUV : MonoBehaviour {

    TAImageComponentType imageComponentType;

    public TAMovementType movementType;

    public Vector2 mainUV = new Vector2(0f, 0f);

    public Vector2 maskUV = new Vector2(0f, 0f);

    RawImage rawImage;
    Image image;

    Vector2 mainOffset = Vector2.zero;
    Vector2 maskOffset = Vector2.zero;

    Material material;

    void Start()
    {
        image = GetComponent<Image>();
        rawImage = GetComponent<RawImage>();

        if (image != null)
        {
            imageComponentType = TAImageComponentType.Image;
            material = image.material;
        }
        else if (rawImage != null)
        {
            imageComponentType = TAImageComponentType.RawImage;
            rawImage = GetComponent<RawImage>();
            material = rawImage.material;
        }

        Vector4 offSet = new Vector4(0, 0, 0, 0);
        // Start expects an Image or RawImage on the object; with neither, material stays null
        // here.
        material.SetVector("_Offset", offSet);
    }

    void LateUpdate()
    {
        if (movementType == TAMovementType.Animated)
        {
            // Example: mainUV (.5, 0) adds up to a mainOffset of (1, 0) after two seconds, which
            // is written as an x offset of -1.
            mainOffset += mainUV * Time.deltaTime;
            maskOffset += maskUV * Time.deltaTime;

            Vector4 offSet = new Vector4(-mainOffset.x, -mainOffset.y, -maskOffset.x, -maskOffset.y);
            material.SetVector("_Offset", offSet);

            if (imageComponentType == TAImageComponentType.Image)
            {
                // Marking the material dirty makes the UI rebuild with the new offset.
                image.SetMaterialDirty();
            }
            else if (imageComponentType == TAImageComponentType.RawImage)
            {
                // The RawImage uvRect is reset to the full texture each frame, so only the shader
                // offset moves the image.
                Rect rect = new Rect(0, 0, 1, 1);
                rawImage.uvRect = rect;
                rawImage.SetMaterialDirty();
            }
        }
        else if (movementType == TAMovementType.Explicit)
        {
            mainOffset = mainUV;
            maskOffset = maskUV;

            Vector4 offSet = new Vector4(-mainOffset.x, -mainOffset.y, -maskOffset.x, -maskOffset.y);
            material.SetVector("_Offset", offSet);

            if (imageComponentType == TAImageComponentType.Image)
            {
                image.SetMaterialDirty();
            }
            else if (imageComponentType == TAImageComponentType.RawImage)
            {
                Rect rect = new Rect(0, 0, 1, 1);
                rawImage.uvRect = rect;
                rawImage.SetMaterialDirty();
            }
        }
    }
}
