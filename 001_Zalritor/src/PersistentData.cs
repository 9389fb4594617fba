/*
 * Loads every PNG in a folder under the persistent data path as a sprite; this is the folder
 * ImportImg copies icons into. A missing folder gives an empty list rather than an error.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public static class PersistentData
{
    public static List<Sprite> GetSprites(string folderName)
    {
        string readDir = Application.persistentDataPath + "/" + folderName;
        Debug.Log("readDir=" + readDir);

        List <Sprite> iconSprites = new List<Sprite>();

        if (!Directory.Exists(readDir))
        {
            Debug.Log("No Directory Created Yet At: " + readDir);
            return iconSprites;
        }

        var info = new DirectoryInfo(readDir);
        FileInfo[] fileinfo = info.GetFiles("*.png");

        foreach (FileInfo file in fileinfo)
        {
            Sprite nSprite = loadSprite(Path.Combine(readDir, file.Name));
            // Sprite names keep the extension, for example "ship.png".
            nSprite.name = file.Name;
            iconSprites.Add(nSprite);
        }

        
        return iconSprites;
    }

    static private Sprite loadSprite(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;

        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            Texture2D tex2d = new Texture2D(32, 32, TextureFormat.ARGB32, false);       // Create Texture in ARGB32 Format
            tex2d.filterMode = FilterMode.Point;                // explicitly set the texture's filter mode
            tex2d.LoadImage(bytes);                             // Load the imagedata into the texture (size is set automatically)
            // The sprite covers the whole image, whatever its size; the pivot is the centre.
            return Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
        }
        return null;
    }
}
