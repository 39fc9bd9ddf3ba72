/*
 * Declares serializable settings classes for the TrueAmbience effects, so they can be edited as
 * arrays in the inspector. They cover per-material UV scrolling, sprite-sheet frames, blending,
 * outline and gradient changes, Animator edits, and named sets of lightmaps, environment lighting,
 * fog, colors, textures, materials and sprites. Most effect classes pick their target by an
 * integer materialID. Fields marked HideInInspector are still serialized but not shown for
 * editing; they sit beside the editable targets, such as startColor next to targetColor and
 * startWidth next to targetWidth.
 */
using UnityEngine;


[System.Serializable]
public class TAMaterial
{
    public int materialID;
    public TATextureProperty[] textureProperties;
}

[System.Serializable]
public class TATextureProperty
{
    /// <summary>
    /// "_MainTex" is the standard main texture property name in Unity shaders.
    /// </summary>
    public string texName = "_MainTex";
    public Vector2 uvValue = Vector2.zero;

    /// <summary>
    /// Hidden from the inspector, alongside the editable uvValue.
    /// </summary>
    [HideInInspector]
    public Vector2 currentUv = Vector2.zero;
}

[System.Serializable]
public class TASpriteMaterial
{
    public int materialID;
    public string texName = "_MainTex";

    /// <summary>
    /// One column and one row by default, a sheet holding a single frame.
    /// </summary>
    public int columns = 1;
    public int rows = 1;
    public int framesPerSecond = 30;

    [HideInInspector]
    public float iX;
    [HideInInspector]
    public float iY = 1f;
    [HideInInspector]
    public Vector2 size;
    /// <summary>
    /// Starts at -1, below any frame index, since frame indices begin at 0.
    /// </summary>
    [HideInInspector]
    public int lastIndex = -1;
}

[System.Serializable]
public class TABlendMaterial
{
    public int materialID;
    public TAMovementType blendType;
    public bool blendDiffuse;
    public bool blendNormal;
    public bool blendSpecular;
    public float value;
}

[System.Serializable]
public class TAOutlineMaterial
{
    public int materialID;
    public TAMovementType effectType;
    public TAOutlineEffect attributeToEffect;
    [HideInInspector]
    public Color startColor;
    public Color targetColor;
    [HideInInspector]
    public float startWidth;
    public float targetWidth;
    public float value;
}

[System.Serializable]
public class TAGradientMaterial
{
    public int materialID;
    public TAMovementType movementType;
    [HideInInspector]
    public float startGradientStart;
    public float targetGradientStart;
    [HideInInspector]
    public float startGradientEnd;
    public float targetGradientEnd;
    public float value;
    /// <summary>
    /// A Material reference hidden from the inspector and stored with the gradient settings.
    /// </summary>
    [HideInInspector]
    public Material cloneMat;
}

[System.Serializable]
public class TAAnimatorEdit
{
    public Animator animator;
    public TAAnimatorEditType changeType;
    public string animationName;
    public string floatName;
    public float floatValue;
    public string intName;
    public int intValue;
    public string boolName;
    public bool boolValue;
}

[System.Serializable]
public class TALightmapData
{
    public string name;

    public Texture2D[] lightmapDirectionality;
    public Texture2D[] lightmapIntensity;

    /// <summary>
    /// Holds Unity LightmapData objects, hidden from the inspector, next to the editable texture
    /// arrays.
    /// </summary>
    [HideInInspector]
    public LightmapData[] lightmapData;
}

[System.Serializable]
public class TAEnvironmentData
{
    public string name;
    public Material skybox;
    public TAAmbientSource ambientSource;
    public TAReflectionSource reflectionSource;
    public TAReflectionResolution reflectionResolution;
    public Cubemap cubemap;
    /// <summary>
    /// All four colors default to white, and both intensities to 1.
    /// </summary>
    public Color ambientColor = Color.white;
    public Color skyColor = Color.white;
    public Color equatorColor = Color.white;
    public Color groundColor = Color.white;
    public float ambientIntensity = 1.0f;
    public float reflectionIntensity = 1.0f;
    public int reflectionBounces = 1;
}

[System.Serializable]
public class TAFogData
{
    public string name;
    public bool enabled;
    public TAFogMode fogMode;
    public Color fogColor = Color.white;
    public float start;
    /// <summary>
    /// Fog defaults to a start of 0, an end of 300 and a density of .3.
    /// </summary>
    public float end = 300.0f;
    public float density = 0.3F;
}

[System.Serializable]
public class TAColorPalette
{
    public string name;
    public Color[] colors;
}

[System.Serializable]
public class TATextureLibrary
{
    public string name;
    public Texture[] textures;
}

[System.Serializable]
public class TAMaterialLibrary
{
    public string name;
    public Material[] materials;
}

[System.Serializable]
public class TASpritelLibrary
{
    public string name;
    public Sprite[] sprites;
}
