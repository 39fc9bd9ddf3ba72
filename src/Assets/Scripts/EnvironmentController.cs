/*
 * At Start, builds one lightmap entry per lightmap texture, pairs each with the directional map at
 * the same index in bakedNormal, and installs the set as the scene's lightmaps.
 */
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
  LightmapData[] lightMaps;
  public Texture2D[] bakedNormal;
  public Texture2D[] lightmapTextures;

  void Start()
  {
    lightMaps = new LightmapData[lightmapTextures.Length];
    for (int i = 0; i < lightmapTextures.Length; i++)
    {
      lightMaps[i] = new LightmapData();
      lightMaps[i].lightmapColor = lightmapTextures[i];
      // bakedNormal needs at least as many entries as lightmapTextures.
      lightMaps[i].lightmapDir = bakedNormal[i];
    }
    LightmapSettings.lightmaps = lightMaps;
  }
}
