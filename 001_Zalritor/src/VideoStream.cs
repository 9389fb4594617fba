/*
 * Plays a video from StreamingAssets at start. videoPath begins empty, so the sibling
 * VideoPlayer's URL is always filename combined with Application.streamingAssetsPath.
 */
using UnityEngine;
using UnityEngine.Video;
using System.IO;

//for remote videos where audio is ok vs texture
// use WebVideo for sdf with no audio

[RequireComponent(typeof(VideoPlayer))]
public class VideoStream : MonoBehaviour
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
