/*
 * Drives an automatic test stroke: StartSimulation opens a line under a fresh object ID, each
 * UpdateMethod call while simulating moves the brush size and colour along sine curves and appends
 * a point at the dummy transform's position, and StopSimulation closes the line and resets the
 * colour chooser. Init, add-point and finish commands all carry the same itsObjectID, so
 * StartSimulation must run before points are added and StopSimulation must come last.
 */
using UnityEngine;


public class TTInputSimulator : DORRATECObject
{
	private TTData itsData;
	private TTCameraManager itsCameraManager;
	private TTDataStore itsDataStore;
	private TTSceneGraph itsSceneGraph;
	private TTGuiColorChooser itsColorChooser;
	public  TTGUI itsTTGui;
	
	private float itsBrushSizeCurrent;
	private float itsBrushSizeLast;
	private Color itsColorCurrent;
	public Transform itsDummy;
	
	
	private System.Guid itsObjectID;
	
	private bool itsIsSimulating;
	private Color itsColorLast;
	private float itsThicknessLast;
	
	void Start () 
	{
		itsData 		= DORRATECAccessor.GetObject<TTData>();
		itsCameraManager 	= DORRATECAccessor.GetObject<TTCameraManager>();
		itsDataStore 		= DORRATECAccessor.GetObject<TTDataStore>();
		itsSceneGraph 		= DORRATECAccessor.GetObject<TTSceneGraph>();
		itsColorChooser 	= DORRATECAccessor.GetObject<TTGuiColorChooser>();
		
		itsObjectID  		= System.Guid.NewGuid();
	}
	
	/// <summary>
	/// Has to be called from outside each frame; it does nothing until StartSimulation sets
	/// itsIsSimulating. Size and colour are updated before the point, so each point already uses
	/// this frame's colour.
	/// </summary>
	public void UpdateMethod()
	{
		if (itsIsSimulating)
		{
			ChangeBrushSize();
			ChangeColor();
			OnEventPoint();
		}
	}
	
	void OnEventPoint()
	{
		Vector3 testPos = itsDummy.position;
		// Depth is forced to -90 whatever the dummy's z is, so only its x and y position matter.
		testPos.z = -90.0f;
		
		float brushSize =  itsData.GetBrushSize() * 20.0f;
		
		TTDrawCommandLineAddPoint drawCommand = new TTDrawCommandLineAddPoint();
		drawCommand.Init(itsObjectID, testPos, brushSize, itsColorCurrent, Time.time, !TTGlobals.GetIsPro());
				
		itsDataStore.AddDrawCommand(drawCommand, false, true);
	}
	
	float itsAngle;
	float itsAngle2;
	float itsColorAngle;
	
	/// <summary>
	/// Maps sin(itsAngle) from -1..1 onto 0..1 and sends only the change since the last frame to
	/// the colour chooser. The speed of itsAngle swings between 45 and 720 degrees per second with
	/// a second sine: at itsAngle2 = 90 the factor is (1+1)/2 = 1, giving 720, and at 270 it is 0,
	/// giving 45. itsAngle2 moves at 45 degrees per second, so a full speed cycle takes 8 seconds.
	/// </summary>
	void ChangeBrushSize()
	{
		float sin = Mathf.Sin(Mathf.Deg2Rad * itsAngle2);
		sin++;
		sin /= 2.0f;
		
		float speed = Mathf.Lerp(45.0f, 720.0f, sin);
		
		itsBrushSizeLast = itsBrushSizeCurrent;
		// The size comes from the angle before it advances, so each frame uses the angle set by
		// the frame before.
		itsBrushSizeCurrent = Mathf.Sin(Mathf.Deg2Rad * itsAngle);
		itsBrushSizeCurrent++;
		itsBrushSizeCurrent /= 2.0f;
		
		itsAngle += Time.deltaTime * speed;
		itsAngle = itsAngle % 360.0f;
		
		itsAngle2 += Time.deltaTime * 45.0f;
		itsAngle2 = itsAngle2 % 360.0f;
		
		float deltaChange = itsBrushSizeCurrent - itsBrushSizeLast;
		
		itsColorChooser.ChangeBrushSize(deltaChange, true);
	}
	
	/// <summary>
	/// Red, green and blue follow sines of the same angle at 1x, 2x and 0.5x, so the mix keeps
	/// drifting. The angle moves 20 degrees per second and wraps by subtracting 360 once.
	/// </summary>
	void ChangeColor()
	{
		float colorR = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle);
		float colorG = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle * 2);
		float colorB = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle * 0.5f);
		
		itsColorCurrent = DORRATECUtility.RGB_to_HSL(new Color(colorR, colorG, colorB, 0.8f));
		
		itsColorAngle += Time.deltaTime * 20.0f;
		
		if (itsColorAngle >= 360.0f)
		{
			itsColorAngle -= 360.0f;
		}
	}
	
	public void StartSimulation()
	{
		itsIsSimulating = true;
		
		itsObjectID  			= System.Guid.NewGuid();
		System.Guid currentLayerID 	= itsData.GetCurrentLayerID();
			
		TTSceneGraphNode sgn 	= itsSceneGraph.GetSceneGraphNode(currentLayerID);
		
		// Example: brush size 0.1, orthographic size 10, layer scale 2 gives 0.1 * (10 / 2) * 1 /
		// 2 = 0.25.
		float layerScale 	= sgn.GetScaleLocal();
		// The line is opened with the stored brush colour. Later points use itsColorCurrent from
		// ChangeColor instead.
		itsColorLast 		= itsData.GetBrushColorHSLA(true);
		float sizeCompensation 	= 1.0f;
		float brushSize 		= itsData.GetBrushSize() *
			((itsCameraManager.GetOrthographicSize() / 2)) * sizeCompensation / layerScale;
				
		TTDrawCommandLineInit drawCommandLineInit = new TTDrawCommandLineInit();

		drawCommandLineInit.Init(itsObjectID, currentLayerID, 
			TTData.eBrush.eLine, itsColorLast, 
		                         brushSize, true);
		
		itsDataStore.AddDrawCommand(drawCommandLineInit, false, true);
	}
	
	public void StopSimulation()
	{
		TTDrawCommandLineFinish drawFinish 	= new TTDrawCommandLineFinish();

		drawFinish.Init(itsObjectID);
					
		itsDataStore.AddDrawCommand(drawFinish, false, true);
		
		itsIsSimulating = false;
		
		TTGuiColorChooser colorChooser 	= DORRATECAccessor.GetObject<TTGuiColorChooser>();
		colorChooser.ResetColor();
	}
}
