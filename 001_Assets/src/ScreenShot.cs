using System.IO;
using UnityEngine;

/// <summary>
/// Screenshots the app takes to hand to the gallery are kept in one folder under the persistent
/// data path until the next start, which clears them.
/// </summary>
public static class ScreenShot
{
    private const string FOLDER = "ScreenShots";

    public static string FolderPath => Path.Combine(Application.persistentDataPath, FOLDER);

    public static void DeleteScreenShots()
    {
        if (!Directory.Exists(FolderPath))
            return;
        foreach (var file in Directory.GetFiles(FolderPath, "*.png"))
        {
            File.Delete(file);
        }
    }
}
