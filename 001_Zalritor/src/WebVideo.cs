/*
 * Starts the sibling VideoPlayer on filename inside StreamingAssets. The empty videoPath check
 * always passes, so that folder is the only source.
 */
using UnityEngine;
using UnityEngine.Video;
using System.IO;

//for where audio doesn't work in remote videos

[RequireComponent(typeof(VideoPlayer))]
public class WebVideo : MonoBehaviour
{
	public string filename = "air-wars-2.mp4";

	private VideoPlayer vidPlayer;

	void Start()
	{
		
		vidPlayer = GetComponent<VideoPlayer>();
		
		string videoPath = "";
		if (string.IsNullOrEmpty(videoPath))
		{
			videoPath = Path.Combine(Application.streamingAssetsPath, filename);
		}
		vidPlayer.url = videoPath;
		
		vidPlayer.Play();
	}
}
