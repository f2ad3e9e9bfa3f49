/*
 * Draws a rubber-band selection rectangle for one camera: a filled quad plus a GL line outline.
 * Create builds the component on a new child of the manager and Init anchors the rectangle's min
 * corner at the start point. Each UpdateRect moves the max corner and repositions and rescales the
 * fill quad. OnRenderObject draws the outline only after the first UpdateRect, and only for the
 * box's own camera. Destroy removes both the quad and the box.
 */
using UnityEngine;

public class TTSelectionBox : DORRATECObject
{
    private TTSelectionBoxManager itsManager;
	/// <summary>
	/// The corners are stored as given, so xMax and yMax can be less than xMin and yMin when the
	/// drag goes left or down.
	/// </summary>
	private Rect itsSelectionRect = new Rect();
	private Color itsRectColor = new Color( 1, 0.8f, 0 );
    private int itsID;
    private bool itsUsable = false;

    private Transform itsFillQuad;
    private Material itsMaterialMarqueeFill;

    private Camera itsCamera;
    private Transform itsCameraTransform;

    /// <summary>
    /// One line material shared by every selection box, built on first draw.
    /// </summary>
    private static Material itsLineMaterial;
    
    /// <summary>
    /// The new object is parented under the manager with its local transform reset, so the quad's
    /// local position is measured in the manager's space.
    /// </summary>
    public static TTSelectionBox Create( int theID, TTSelectionBoxManager theManager, Camera theCamera, int theLayerID, Vector2 thePositionWorld)
    {
        var aSelectionBoxObject = new GameObject("SelectionBox");
        aSelectionBoxObject.transform.parent = theManager.transform;
        DORRATECUtility.ResetLocal(aSelectionBoxObject.transform);

        TTSelectionBox aResult = aSelectionBoxObject.AddComponent<TTSelectionBox>();
        aResult.Init( theID, theManager, theCamera, theLayerID, thePositionWorld);

        return aResult;
    }
    
    private void Init( int theID, TTSelectionBoxManager theManager, Camera theCamera, int theLayerID, Vector2 thePositionWorld )
    {
        itsID = theID;
        itsManager = theManager;
        // The fill material comes from the manager, so the colour set below applies to that
        // material.
        itsMaterialMarqueeFill = itsManager.itsMaterialMarqueeFill;
        itsCamera = theCamera;
        itsCameraTransform = itsCamera.transform;
        itsSelectionRect.xMin = thePositionWorld.x;
        itsSelectionRect.yMin = thePositionWorld.y;
        var aColor = itsRectColor;
        aColor.a = 0.7f;

        itsFillQuad = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
        // The collider is removed so the fill quad does not take part in physics or raycasts.
        Destroy ( itsFillQuad.GetComponent<Collider>() );
        itsFillQuad.gameObject.layer = theLayerID;
        itsFillQuad.name = "SelectionFill" + itsID;
        itsFillQuad.GetComponent<Renderer>().material = itsMaterialMarqueeFill;

        // Kept hidden until the first UpdateRect gives it a size.
        itsFillQuad.gameObject.SetActive(false);

        itsMaterialMarqueeFill.color = aColor;
    }
    
    public void Destroy()
    {
        Destroy ( itsFillQuad.gameObject  );
        Destroy( gameObject  );
    }
    
    public Rect GetRect()
    {
        return itsSelectionRect;
    }
    
    public void UpdateRect( Vector2 thePointWorld2)
    {
        var thePointWorld = (Vector3) thePointWorld2;
        itsSelectionRect.xMax = thePointWorld.x;
        itsSelectionRect.yMax = thePointWorld.y;

        // Places the fill just past the camera's near clip plane, so it draws in front of the
        // scene.
        float aZ = itsCameraTransform.position.z + itsCamera.nearClipPlane + 0.01f;

        // The quad needs a positive width and height. The stored rectangle keeps its unswapped
        // corners for the outline.
        Rect aRect = EnsurePositiveSize( itsSelectionRect);

        Vector3 aCenter = aRect.center;
        aCenter.z = aZ;
        itsFillQuad.localPosition = aCenter;
        itsFillQuad.localScale = new Vector3( aRect.width, aRect.height, 1  );
        itsFillQuad.gameObject.SetActive(true);
        itsUsable = true;
    }

    /// <summary>
    /// Builds the shared material once from the built-in colored shader, with alpha blending, no
    /// culling and no depth writes. It is hidden and not saved.
    /// </summary>
    static void CreateLineMaterial()
    {
        if (! itsLineMaterial) {
            Shader aShader = Shader.Find( "Hidden/Internal-Colored" );
            itsLineMaterial = new Material ( aShader );
            itsLineMaterial.hideFlags = HideFlags.HideAndDontSave;
            itsLineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            itsLineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            itsLineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            itsLineMaterial.SetInt("_ZWrite", 0);     
        }
    }

    void OnRenderObject()
    {
        // OnRenderObject runs for every camera, so lines are drawn only for this box's camera.
        if (Camera.current == itsCamera) {
            if (! itsUsable) {
                return;
            }

            float aZ = itsCameraTransform.position.z + itsCamera.nearClipPlane + 0.01f;

            CreateLineMaterial();
            itsLineMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            GL.Color( itsRectColor );
            
            // Each pair of vertices is one GL line: bottom edge, top edge, left edge, right edge.
            // Corner order does not matter here, so the unswapped rectangle works.
            GL.Vertex3( itsSelectionRect.xMin, itsSelectionRect.yMin, aZ  );
            GL.Vertex3( itsSelectionRect.xMax, itsSelectionRect.yMin, aZ  );
                
            GL.Vertex3( itsSelectionRect.xMin, itsSelectionRect.yMax, aZ  );
            GL.Vertex3( itsSelectionRect.xMax, itsSelectionRect.yMax, aZ  );
            
            GL.Vertex3( itsSelectionRect.xMin, itsSelectionRect.yMin, aZ  );
            GL.Vertex3( itsSelectionRect.xMin, itsSelectionRect.yMax, aZ  );
                
            GL.Vertex3( itsSelectionRect.xMax, itsSelectionRect.yMin, aZ  );
            GL.Vertex3( itsSelectionRect.xMax, itsSelectionRect.yMax, aZ  );

            GL.End();
        }
    }



    
    /// <summary>
    /// Rect is a struct, so this swaps a copy and leaves itsSelectionRect unchanged. For example,
    /// xMin 5 and xMax 2 become 2 and 5.
    /// </summary>
    private Rect EnsurePositiveSize( Rect theRect)
    {
        if (theRect.xMin > theRect.xMax) {
            float aSwap = theRect.xMin;
            theRect.xMin = theRect.xMax;
            theRect.xMax = aSwap;
        }
        
        if (theRect.yMin > theRect.yMax) {
            float aSwap = theRect.yMin;
            theRect.yMin = theRect.yMax;
            theRect.yMax = aSwap;
        }
        
        return theRect;
    }      
}
