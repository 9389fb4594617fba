/*
 * Loads the scene named in nextSceneName. When CrazySDK is available it waits for Init's callback
 * first; otherwise it loads straight away.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CrazyGames;

public class CrazySDKLoadingScene : MonoBehaviour
{
    public string nextSceneName;

    // Start is called before the first frame update
    void Start()
    {
        // If the name is missing it logs an error and stays in this scene.
        if (string.IsNullOrEmpty(nextSceneName))
        {
            Debug.LogError("Please provide a nextSceneName in " + this.gameObject.name);
            return;
        }

        if (CrazySDK.IsAvailable)
        {
            CrazySDK.Init(() =>
            {
                Debug.Log("CrazySDK initialized");
                SceneManager.LoadScene(nextSceneName);
            });
        }
        else
        {
            SceneManager.LoadScene(nextSceneName);
        }
    }
}
