/*
 * Lets the user pick a PNG through the file browser and copies it into the persistent data folder
 * named by directoryName, the same folder layout PersistentData.GetSprites reads. OnImgLoaded
 * fires only when a new copy was made.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Events;
using Crosstales.FB;

public class ImportImg : MonoBehaviour
{
    public string directoryName = "Icons";
    public UnityEvent OnImgLoaded = new UnityEvent();

    public void ChooseAndLoadImg()
    {
        string filePath = FileBrowser.OpenSingleFile("png");

        if (filePath.Length == 0) return;

        string fileName = Path.GetFileName(filePath);

        // copy to persistent data
        string createDir = Application.persistentDataPath + "/" + directoryName;

        if (!Directory.Exists(createDir))
            Directory.CreateDirectory(createDir);

        string newFilePath = Path.Combine(createDir, fileName);

        // A file with the same name is never overwritten, and the event is not raised in that
        // case.
        if (!File.Exists(newFilePath))
        {
            File.Copy(filePath, newFilePath);
            print("Copyied: " + filePath + " to " + newFilePath);

            OnImgLoaded.Invoke();
        }
        else
            print("File already exists at: " + newFilePath);
    }
}
