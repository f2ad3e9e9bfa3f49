/*
 * Renders this camera into a 2048-pixel-wide render texture and shows that texture on a quad
 * parented to the camera, one unit in front of it and sized to its orthographic view.
 */
using DORRATECCore;
using UnityEngine;

public class TTCameraMain : TTCamera
{
    RenderTexture itsRenderTexture;
    public Material itsRenderTextureMaterial;
    GameObject itsRenderTextureGameObject;

    void Start()
    {
        // The texture must exist before it is assigned as the camera's target.
        CreateRenderTexture(2048);	
        itsCamera.targetTexture = itsRenderTexture;
    }

    void CreateRenderTexture(int theSize)
    {

        float aspect = (float)Screen.width / (float)Screen.height;
        int currentRenderTextureWidth = theSize;
        // The height follows the screen's aspect, so 1920×1080 gives 2048 by 1152.
        int currentRenderTextureHeight = (int)(currentRenderTextureWidth / aspect);

        itsRenderTexture = new RenderTexture(currentRenderTextureWidth, currentRenderTextureHeight, 24, RenderTextureFormat.ARGB32);
        itsRenderTexture.antiAliasing = 0;
        itsRenderTexture.anisoLevel = 1;
        itsRenderTexture.filterMode = FilterMode.Trilinear;
        itsRenderTexture.autoGenerateMips = false;
        itsRenderTexture.useMipMap = false;
        itsRenderTexture.Create();

        // itsRenderTextureMaterial must be assigned, as the texture is bound to its _MainTex here.
        itsRenderTextureMaterial.SetTexture("_MainTex", itsRenderTexture);
        itsRenderTextureGameObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
        itsRenderTextureGameObject.transform.parent = transform;
        itsRenderTextureGameObject.transform.localPosition = new Vector3(0, 0, 1.0f);
        itsRenderTextureGameObject.transform.localRotation = Quaternion.identity;
        float height = itsCamera.orthographicSize * 2.0f;
        float width = aspect * height;
        // The quad matches the view at creation time, so size 5 at aspect 16:9 gives 17.78 by 10;
        // later size or screen changes do not resize it.
        itsRenderTextureGameObject.transform.localScale = new Vector3(width, height, 1.0f);
        itsRenderTextureGameObject.layer = LayerMask.NameToLayer("rendertexture");
        itsRenderTextureGameObject.name = "RenderTextureQuad";
        MeshRenderer myRenderer = itsRenderTextureGameObject.GetComponent<MeshRenderer>();
        myRenderer.material = itsRenderTextureMaterial;
    }
}
