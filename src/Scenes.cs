/// <summary>
/// Load and ToArray both return the lines of the Data/Build.Scenes text resource, read through
/// ResourceUtils.
/// </summary>
public static class Scenes {

    private const string assetFile = "Assets/Resources/Data/Build.Scenes.txt";
    private const string resourceFile = "Data/Build.Scenes";

    public static string[] Load() {

        return ResourceUtils.ReadAllLines(resourceFile);
    }

    public static void Export () {
  
    }
    
    public static string[] ToArray () {
        return Load();
    }
}
