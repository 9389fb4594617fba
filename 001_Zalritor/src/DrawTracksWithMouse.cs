/*
 * Paints into a 1024×1024 float render texture that this mesh's material reads as _Splat. While
 * the left button is held over this object's collider, the hit UV is passed to a brush material
 * and the texture is redrawn through it. The right button passes any hit point to db.cubeFollow.
 */
using UnityEngine;

public class DrawTracksWithMouse : MonoBehaviour
{

    [SerializeField]
    private float _brushSize = 8f;
    public float BrushSize
    {
        get => _brushSize;
        // The setters push the value to the brush material only once it exists, so Start reassigns
        // them to apply the inspector values.
        set
        {
            _brushSize = value;
            if (drawMat) drawMat.SetFloat("_BrushSize", _brushSize);
        }
    }
    [SerializeField]
    private float _brushPressure = 1f;
    public float BrushPressure
    {
        get => _brushPressure;
        set {
            _brushPressure = value;
            if (drawMat) drawMat.SetFloat("_Trasparency", _brushPressure);
        }
    }

    Camera cam;
    public Shader drawShader;

    RenderTexture splatMap;
    Material mudMat;
    Material drawMat;

    RaycastHit hit;

    void Start()
    {
        if (!cam)
            cam = Camera.main;

        drawMat = new Material(drawShader);
        drawMat.SetVector("_Color", Color.red);
        BrushSize = _brushSize;
        BrushPressure = _brushPressure;

        // Renderer.material returns this renderer's own material instance, so the splat texture is
        // set on this object only.
        mudMat = GetComponent<MeshRenderer>().material;
        splatMap = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGBFloat);

        mudMat.SetTexture("_Splat", splatMap);
    }

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // The hit must be on this object's own collider, and RaycastHit.textureCoord holds a
            // real UV only for a MeshCollider.
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit) && hit.collider.gameObject == gameObject)
            {
                drawMat.SetVector("_Coordinate", new Vector4(hit.textureCoord.x, hit.textureCoord.y, 0, 0));
                // A Blit cannot read and write the same texture, so the map is first copied to a
                // temporary texture and then drawn back through the brush; the temporary is
                // released in the same frame.
                RenderTexture temp = RenderTexture.GetTemporary(splatMap.width, splatMap.height, 0, RenderTextureFormat.ARGBFloat);
                Graphics.Blit(splatMap, temp);
                Graphics.Blit(temp, splatMap, drawMat);
                RenderTexture.ReleaseTemporary(temp);
            }
        }

        if (Input.GetMouseButton(1))
        {
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
            {
                db.cubeFollow(1, hit.point, 0.2f);
            }
        }
    }
}
