/*
 * Renders the attached camera upside down with a depth texture, flipping the projection each frame
 * and inverting culling so faces stay visible.
 */
using UnityEngine;

public class DepthCam : MonoBehaviour
{
    [SerializeField] RenderTexture rt;

    Camera cam;
    void Start()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.Depth;
        
    }

    // Update is called once per frame
    void Update()
    {



    }


	void OnPreCull()
	{
		cam.ResetWorldToCameraMatrix();
		cam.ResetProjectionMatrix();
		// Resetting first keeps the flip from compounding every frame.
		cam.projectionMatrix = cam.projectionMatrix * Matrix4x4.Scale(new Vector3( 1, -1, 1));
	}

	void OnPreRender()
	{
		GL.invertCulling = true;
	}

	void OnPostRender()
	{
		GL.invertCulling = false;
	}

}
