/*
 * Builds a scene, runs frames and turns text command lines into simulated pointer, key, text and
 * display input, returning one line of output per command. Start clears engine state and the
 * project assembly's static delegates, dictionaries and lists, builds the scene, and then runs its
 * first frames. Execute splits a line and dispatches on its first word; each input command is
 * followed by a few frames so handlers see it. The pointer methods share the per-pointer target
 * and position tables, so every touch array lists all held pointers. Show and Describe walk the
 * hierarchy, and project components are read back from the scene graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the app: holds the scene, runs frames and carries out the commands typed on standard input.
/// Tests drive the same class.
/// </summary>
public class PlayerSession
{
	#region members
	/// <summary>
	/// Held pointers by id. Its count decides whether mouse button 0 stays down after one pointer
	/// is released.
	/// </summary>
	private readonly Dictionary<int, GameObject> itsPressed = new Dictionary<int, GameObject>();
	/// <summary>
	/// Last position of each held pointer. SetTouches makes one touch per entry, and release reads
	/// the position from here.
	/// </summary>
	private readonly Dictionary<int, Vector2> itsPointerPositions = new Dictionary<int, Vector2>();
	/// <summary>
	/// Pointer id used by tap and drag, and by press and release when no id is given.
	/// </summary>
	private const int itsMousePointer = 0;
	// Set by the program: wait runs its frames at the loop's pace for that many seconds on the clock (unset, as in tests: at once).
	public Action<float> itsWaitOnClock;
	#endregion

	/// <summary>
	/// Also returned after an unknown command or a missing argument.
	/// </summary>
	public const string itsHelp =
		"commands: tap NAME | press NAME [ID] | release NAME [ID] | drag NAME X1 Y1 X2 Y2 [STEPS] | down NAME ID X Y | move ID X Y | up ID X Y |\n" +
		"          key KEYCODE | keydown KEYCODE | keyup KEYCODE | type TEXT | wait SECONDS | frames N | display W H | display off N | show [NAME] | quit";

	/// <summary>Builds the scene and runs the first frames (0.67 s): the shipped data is read and the GUI started.</summary>
	public void Start()
	{
		// Static state is cleared before Build. Clearing afterwards would drop the handlers and
		// lists the new scene's components register when they wake.
		Engine.Reset();
		DORRATECAccessor.Clear();
		ForgetStaticState();
		new SceneBuilder().Build();
		RunFrames(40);
	}

	// Unity starts each play with fresh static state: handlers and lists of an earlier scene in this process are dropped.
	private static void ForgetStaticState()
	{
		// Covers every type in the assembly that holds TTGUI.
		foreach (Type aType in typeof(TTGUI).Assembly.GetTypes())
		{
			foreach (FieldInfo aField in aType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// Reading a static field of an open generic type throws in reflection, so such
				// types are skipped.
				if (aType.ContainsGenericParameters)
				{
					continue;
				}
				// Writable delegate fields, including event backing fields, are nulled and
				// readonly ones are left alone. Arrays report IsFixedSize, so they keep their
				// contents, while growable lists and all dictionaries are emptied.
				if (typeof(Delegate).IsAssignableFrom(aField.FieldType) && !aField.IsInitOnly)
				{
					aField.SetValue(null, null);
				}
				else if (aField.GetValue(null) is System.Collections.IDictionary aDictionary)
				{
					aDictionary.Clear();
				}
				else if (aField.GetValue(null) is System.Collections.IList aList && !aList.IsFixedSize)
				{
					aList.Clear();
				}
			}
		}
	}

	public void RunFrames(int theCount)
	{
		// Checks for a quit before each frame, so a quit requested inside a frame ends the run
		// early.
		for (int i = 0; i < theCount && !Engine.IsQuitRequested; i++)
		{
			Engine.RunFrame();
		}
	}

	public bool IsQuitRequested()
	{
		return Engine.IsQuitRequested;
	}

	#region commands
	/// <summary>Carries out one command line and returns what it prints.</summary>
	public string Execute(string theLine)
	{
		// Splits on runs of spaces or tabs. For example, "  drag  X 1 2 3 4 " gives ["drag", "X",
		// "1", "2", "3", "4"].
		string[] aParts = theLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (aParts.Length == 0)
		{
			return "";
		}
		// Only the command word ignores case; names and key names are matched by their own rules.
		string aCommand = aParts[0].ToLowerInvariant();
		// the rest of the line: names may hold spaces (the background swatches "color_RGBA(r, g, b, a)")
		string aRest = theLine.Trim().Substring(aParts[0].Length).Trim();
		try
		{
			switch (aCommand)
			{
				// The press and release fall in different frames, with two frames after each, so
				// handlers see a full tap at the target's centre.
				case "tap":
				{
					GameObject aTarget = FindObject(aRest);
					Vector2 aPosition = PointerInput.ScreenCenterOf(aTarget);
					PointerDown(aTarget, itsMousePointer, aPosition);
					RunFrames(2);
					PointerUp(itsMousePointer, aPosition);
					RunFrames(2);
					return "tapped " + aTarget.name;
				}
				case "press":
				{
					// Takes the name from one token, unlike tap.
					GameObject aTarget = FindObject(aParts[1]);
					int aId = aParts.Length > 2 ? int.Parse(aParts[2]) : itsMousePointer;
					PointerDown(aTarget, aId, PointerInput.ScreenCenterOf(aTarget));
					RunFrames(1);
					return "pressed " + aTarget.name;
				}
				case "release":
				{
					// The name is only echoed back. If this id isn't held, the release happens at
					// (0, 0).
					int aId = aParts.Length > 2 ? int.Parse(aParts[2]) : itsMousePointer;
					Vector2 aPosition = itsPointerPositions.TryGetValue(aId, out Vector2 aLast) ? aLast : Vector2.zero;
					PointerUp(aId, aPosition);
					RunFrames(1);
					return "released " + aParts[1];
				}
				case "drag":
				{
					GameObject aTarget = FindObject(aParts[1]);
					Vector2 aFrom = new Vector2(ParseFloat(aParts[2]), ParseFloat(aParts[3]));
					Vector2 aTo = new Vector2(ParseFloat(aParts[4]), ParseFloat(aParts[5]));
					// With 4 steps from (0,0) to (100,50), the moves go to (25,12.5), (50,25),
					// (75,37.5) and (100,50). The last step lands exactly on the end point, and 0
					// steps skips the loop.
					int aSteps = aParts.Length > 6 ? int.Parse(aParts[6]) : 10;
					PointerDown(aTarget, itsMousePointer, aFrom);
					RunFrames(1);
					for (int i = 1; i <= aSteps; i++)
					{
						PointerMove(itsMousePointer, Vector2.Lerp(aFrom, aTo, i / (float)aSteps));
						RunFrames(1);
					}
					PointerUp(itsMousePointer, aTo);
					RunFrames(1);
					return "dragged " + aTarget.name;
				}
				case "down":
				{
					GameObject aTarget = FindObject(aParts[1]);
					PointerDown(aTarget, int.Parse(aParts[2]), new Vector2(ParseFloat(aParts[3]), ParseFloat(aParts[4])));
					RunFrames(1);
					return "down " + aTarget.name;
				}
				case "move":
					// move and up take a pointer id and screen position, not an object.
					PointerMove(int.Parse(aParts[1]), new Vector2(ParseFloat(aParts[2]), ParseFloat(aParts[3])));
					RunFrames(1);
					return "moved " + aParts[1];
				case "up":
					PointerUp(int.Parse(aParts[1]), new Vector2(ParseFloat(aParts[2]), ParseFloat(aParts[3])));
					RunFrames(1);
					return "up " + aParts[1];
				case "key":
				{
					// The key is held for one frame and released in the next.
					KeyCode aKey = ParseKey(aParts[1]);
					Input.SetKey(aKey, true);
					RunFrames(1);
					Input.SetKey(aKey, false);
					RunFrames(1);
					return "key " + aKey;
				}
				case "keydown":
				{
					KeyCode aKey = ParseKey(aParts[1]);
					Input.SetKey(aKey, true);
					RunFrames(1);
					return "keydown " + aKey;
				}
				case "keyup":
				{
					KeyCode aKey = ParseKey(aParts[1]);
					Input.SetKey(aKey, false);
					RunFrames(1);
					return "keyup " + aKey;
				}
				// Passes the whole remainder, so the typed text keeps its spaces.
				case "type":
					return TypeText(aRest);
				case "wait":
					if (itsWaitOnClock != null)
					{
						itsWaitOnClock(ParseFloat(aParts[1]));
						return "waited " + aParts[1];
					}
					// Without the clock hook, each second is 60 frames, with at least one frame.
					// For example, "wait 0.5" runs 30 frames, and "wait 0.001" rounds to 0 and
					// runs 1.
					RunFrames(Mathf.Max(1, Mathf.RoundToInt(ParseFloat(aParts[1]) * 60f)));
					return "waited " + aParts[1];
				case "frames":
					RunFrames(int.Parse(aParts[1]));
					return "ran " + aParts[1] + " frames";
				case "display":
					return PlugDisplay(aParts);
				case "show":
					// With a name, describes that object's subtree from depth 0. Without one,
					// shows the displays and all active roots.
					return aParts.Length > 1 ? Describe(FindObject(aRest), 0) : Show();
				case "quit":
					// No frames are run here; the loops stop once Engine reports the quit.
					Application.Quit();
					return "quit";
				case "help":
					return itsHelp;
				default:
					return "unknown command: " + aParts[0] + "\n" + itsHelp;
			}
		}
		catch (IndexOutOfRangeException)
		{
			// Raised when a command has fewer tokens than it indexes.
			return "missing argument\n" + itsHelp;
		}
		catch (FormatException theException)
		{
			return "bad argument: " + theException.Message;
		}
		catch (ArgumentException theException)
		{
			// Carries the messages for unknown objects, unknown keys and a bad display index.
			return theException.Message;
		}
	}

	// An external display plugged in (display WIDTH HEIGHT) or unplugged (display off N), as its cable would.
	private string PlugDisplay(string[] theParts)
	{
		// "display 800 600" connects a display, and the reply names the display's index as the
		// last one in the list. "display off 1" disconnects one.
		if (theParts[1] != "off")
		{
			Display.Connect(int.Parse(theParts[1]), int.Parse(theParts[2]));
			RunFrames(2);
			return "connected display " + (Display.displays.Length - 1) + ": " + theParts[1] + "x" + theParts[2];
		}
		int aIndex = int.Parse(theParts[2]);
		// Index 0 is never accepted, so only displays 1 to Length-1 can be unplugged.
		if (aIndex < 1 || aIndex >= Display.displays.Length)
		{
			throw new ArgumentException("no external display " + aIndex);
		}
		Display.Disconnect(Display.displays[aIndex]);
		RunFrames(2);
		return "disconnected display " + aIndex;
	}

	private static float ParseFloat(string theText)
	{
		// Uses the invariant culture, so "0.5" parses the same under any system locale.
		return float.Parse(theText, CultureInfo.InvariantCulture);
	}

	private static KeyCode ParseKey(string theText)
	{
		// A single digit maps to the top-row key, so "5" becomes Alpha5. Other text is an enum
		// name matched without case, so "return" gives Return; a numeric string parses as the
		// enum's numeric value.
		if (theText.Length == 1 && char.IsDigit(theText[0]))
		{
			theText = "Alpha" + theText;
		}
		if (Enum.TryParse(theText, true, out KeyCode aKey))
		{
			return aKey;
		}
		throw new ArgumentException("unknown key: " + theText);
	}
	#endregion

	#region pointers
	private void PointerDown(GameObject theTarget, int theId, Vector2 thePosition)
	{
		// Both tables are updated before SetTouches, so the new pointer appears in the touch array
		// as Began. Any pointer id also presses mouse button 0.
		itsPressed[theId] = theTarget;
		itsPointerPositions[theId] = thePosition;
		SetTouches(theId, TouchPhase.Began);
		Input.SetMouseButton(0, true);
		PointerInput.Down(theTarget, theId, thePosition);
	}

	private void PointerMove(int theId, Vector2 thePosition)
	{
		itsPointerPositions[theId] = thePosition;
		SetTouches(theId, TouchPhase.Moved);
		PointerInput.Move(theId, thePosition);
	}

	private void PointerUp(int theId, Vector2 thePosition)
	{
		// The release position is stored first, so the Ended touch carries it. The entries are
		// removed only afterwards, so the next touch array leaves the pointer out.
		itsPointerPositions[theId] = thePosition;
		SetTouches(theId, TouchPhase.Ended);
		PointerInput.Up(theId, thePosition);
		itsPressed.Remove(theId);
		itsPointerPositions.Remove(theId);
		// Mouse button 0 stays down while any other pointer is still held.
		Input.SetMouseButton(0, itsPressed.Count > 0);
	}

	private void SetTouches(int theChangedId, TouchPhase thePhase)
	{
		// Every held pointer is reported each time, and all but the changed one are Stationary.
		// For example, with 0 and 1 held, moving 1 gives 0 Stationary and 1 Moved.
		List<Touch> aTouches = new List<Touch>();
		foreach (KeyValuePair<int, Vector2> aPair in itsPointerPositions)
		{
			TouchPhase aPhase = aPair.Key == theChangedId ? thePhase : TouchPhase.Stationary;
			aTouches.Add(new Touch(aPair.Key, aPair.Value, aPhase));
		}
		Input.SetTouches(aTouches.ToArray());
	}

	private string TypeText(string theText)
	{
		InputField aField = null;
		// Prefers the InputField on the selected object, then falls back to any active InputField.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
		{
			aField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
		}
		if (aField == null)
		{
			aField = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.gameObject.activeInHierarchy);
		}
		if (aField == null)
		{
			// A frame still runs, so timing matches the case where text is typed.
			RunFrames(1);
			return "typed (no input field)";
		}
		aField.SetTextFromPlayer(theText);
		aField.SubmitFromPlayer();
		RunFrames(1);
		return "typed into " + aField.gameObject.name;
	}
	#endregion

	#region show
	/// <summary>Finds a GameObject by name or by a path ending in "A/B" (active ones first).</summary>
	public GameObject FindObject(string theName)
	{
		// Destroyed objects compare equal to null in Unity and are dropped. An active match wins
		// over an inactive one.
		List<GameObject> aAll = Engine.GetAllGameObjects().Where(g => g != null).ToList();
		GameObject aFound = aAll.FirstOrDefault(g => g.activeInHierarchy && Matches(g, theName))
			?? aAll.FirstOrDefault(g => Matches(g, theName));
		if (aFound == null)
		{
			throw new ArgumentException("no object named " + theName);
		}
		return aFound;
	}

	private static bool Matches(GameObject theObject, string theName)
	{
		// A plain name must equal the object's name exactly. A name with a slash matches whole
		// path segments from the end: "Panel/Button" matches "TTGUI/Panel/Button" but not
		// "TTGUI/MyPanel/Button". A leading slash is trimmed, so it doesn't anchor the match at
		// the root.
		if (!theName.Contains("/"))
		{
			return theObject.name == theName;
		}
		return ("/" + GetPath(theObject)).EndsWith("/" + theName.TrimStart('/'));
	}

	public static string GetPath(GameObject theObject)
	{
		// Builds the path root-first by walking up the parents, for example
		// "TTGUI/itsPanelWorkspace".
		string aPath = theObject.name;
		for (Transform aParent = theObject.transform.parent; aParent != null; aParent = aParent.parent)
		{
			aPath = aParent.name + "/" + aPath;
		}
		return aPath;
	}

	/// <summary>Prints the displays and the active hierarchy: what the screens would show.</summary>
	public string Show()
	{
		StringBuilder aBuilder = new StringBuilder("displays: ");
		aBuilder.AppendLine(string.Join(", ", Display.displays.Select((d, i) => i + " " + d.systemWidth + "x" + d.systemHeight + " rendering " + d.renderingWidth + "x" + d.renderingHeight)));
		// Only active roots are listed, and Describe lists only their active descendants.
		foreach (GameObject aRoot in Engine.GetAllGameObjects().Where(g => g != null && g.transform.parent == null && g.activeInHierarchy))
		{
			aBuilder.Append(Describe(aRoot, 0));
		}
		return aBuilder.ToString().TrimEnd('\n');
	}

	private static string Describe(GameObject theObject, int theDepth)
	{
		StringBuilder aBuilder = new StringBuilder();
		// Indents two spaces per level.
		aBuilder.Append(new string(' ', theDepth * 2)).Append(theObject.name);
		if (!theObject.activeInHierarchy)
		{
			aBuilder.Append(" (inactive)");
		}
		List<string> aDetails = new List<string>();
		foreach (Component aComponent in theObject.GetComponents<Component>())
		{
			// A component whose script is missing comes back null.
			if (aComponent == null)
			{
				continue;
			}
			// Adds one detail per component. Transform and RectTransform add nothing here, since
			// position and scale are added below. Other Unity components are omitted, and project
			// components are described by DescribeProjectComponent.
			switch (aComponent)
			{
				case Text aText:
					aDetails.Add("text \"" + aText.text + "\"");
					break;
				case InputField aInput:
					aDetails.Add("input \"" + aInput.text + "\"");
					break;
				case Image aImage:
					aDetails.Add("image " + FormatColor(aImage.color));
					break;
				case RawImage aRaw:
					aDetails.Add("rawimage " + FormatColor(aRaw.color) + (aRaw.texture != null ? " texture " + aRaw.texture.width + "x" + aRaw.texture.height : ""));
					break;
				case Button aButton:
					aDetails.Add(aButton.interactable ? "button" : "button disabled");
					break;
				case Slider aSlider:
					aDetails.Add("slider " + aSlider.value.ToString("0.###", CultureInfo.InvariantCulture));
					break;
				case MeshFilter aFilter:
					if (aFilter.sharedMesh != null)
					{
						aDetails.Add("mesh " + aFilter.sharedMesh.vertexCount + " vertices");
					}
					break;
				case Camera aCamera:
					aDetails.Add("camera background " + FormatColor(aCamera.backgroundColor) + DescribeCamera(aCamera));
					break;
				case Funnel.Funnel aFunnel:
					aDetails.Add("syphon " + (aFunnel.enabled ? "on " : "off ") + aFunnel.screenWidth + "x" + aFunnel.screenHeight);
					break;
				case Transform _:
					break;
				default:
					if (aComponent.GetType().Assembly == typeof(TTGUI).Assembly)
					{
						aDetails.Add(DescribeProjectComponent(aComponent));
					}
					break;
			}
		}
		Transform aTransform = theObject.transform;
		// Only a position other than zero and a scale other than one are printed.
		if (aTransform.localPosition != Vector3.zero)
		{
			aDetails.Add("at " + aTransform.localPosition);
		}
		if (aTransform.localScale != Vector3.one)
		{
			aDetails.Add("scale " + aTransform.localScale);
		}
		if (aDetails.Count > 0)
		{
			aBuilder.Append(": ").Append(string.Join(", ", aDetails));
		}
		aBuilder.Append('\n');
		for (int i = 0; i < aTransform.childCount; i++)
		{
			GameObject aChild = aTransform.GetChild(i).gameObject;
			// Inactive children are listed only under an inactive object named directly by show,
			// and only one level deep, since their own children can't be active in the hierarchy.
			if (aChild.activeInHierarchy || theDepth == 0 && !theObject.activeInHierarchy)
			{
				aBuilder.Append(Describe(aChild, theDepth + 1));
			}
		}
		return aBuilder.ToString();
	}

	// A camera: off when disabled, its rect when not the whole screen, the display or the size of the texture it renders into.
	private static string DescribeCamera(Camera theCamera)
	{
		string aText = theCamera.enabled ? "" : " off";
		Rect aRect = theCamera.rect;
		// The full-screen rect (0, 0, 1, 1) prints nothing.
		if (aRect != new Rect(0f, 0f, 1f, 1f))
		{
			aText += string.Format(CultureInfo.InvariantCulture, " rect ({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", aRect.x, aRect.y, aRect.width, aRect.height);
		}
		if (theCamera.targetDisplay != 0)
		{
			aText += " display " + theCamera.targetDisplay;
		}
		if (theCamera.targetTexture != null)
		{
			aText += " target " + theCamera.targetTexture.width + "x" + theCamera.targetTexture.height;
		}
		if (theCamera.GetComponent<TTCameraGraphics>() != null)
		{
			// the workspace's view: zoom (orthographic size) and where it looks
			aText += string.Format(CultureInfo.InvariantCulture, " zoom {0:0.##} looking at ({1:0.#}, {2:0.#})", theCamera.orthographicSize, theCamera.transform.position.x, theCamera.transform.position.y);
		}
		return aText;
	}

	// The project's components: their name, and what the scene graph shows of the node, crosshair or clip they stand for.
	private static string DescribeProjectComponent(Component theComponent)
	{
		// The three checks below are independent, so one component can add several parts.
		string aText = theComponent.GetType().Name;
		if (theComponent is TTSceneGraphNodeComponent aNodeComponent && DORRATECAccessor.GetObject<TTSceneGraph>()?.GetSceneGraphLine(aNodeComponent.GetID()) is TTSceneGraphLine aLine)
		{
			// a line: its points, the vertices of its meshes and its brush
			List<TTLinePoint> aLinePoints = (List<TTLinePoint>)typeof(TTSceneGraphLine).GetField("itsPoints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aLine);
			aText += " line " + aLinePoints.Count + " points " + aLine.GetVertexCount() + " vertices" + (aLine.GetIsEraser() ? " eraser" : "");
			// rewound (the inspector's rewind slider): how many of its points it shows
			aText += aLine.GetPointCountToRender() >= 0 && aLine.GetPointCountToRender() < aLinePoints.Count ? " showing " + aLine.GetPointCountToRender() : "";
			// Reports the largest point thickness, or 0 for a line with no points.
			aText += " thickness " + (aLinePoints.Count > 0 ? aLinePoints.Max(p => p.itsThickness) : 0f).ToString("0.##", CultureInfo.InvariantCulture);
			Mesh aLineMesh = aLine.GetMesh();
			if (aLineMesh != null && aLineMesh.colors.Length > 0)
			{
				// Takes the colour of the first vertex only.
				aText += " colour " + FormatColor(aLineMesh.colors[0]);
			}
		}
		if (theComponent is TTSceneGraphNodeComponent aNodePart && DORRATECAccessor.GetObject<TTSceneGraph>() is TTSceneGraph aGraph
			&& aGraph.GetSceneGraphNode(aNodePart.GetID()) is TTSceneGraphNode aNode && (aNode is TTSceneGraphLayer || aNode is TTSceneGraphEmpty))
		{
			// a layer or group: what the workspace and the layer cards show of it
			aText += string.Format(CultureInfo.InvariantCulture, " {0}{1} depth {2:0.###} alpha {3:0.##} pos {4} scale {5:0.###} angle {6:0.#}{7}{8}",
				aNode is TTSceneGraphEmpty ? "group" : "layer", aGraph.GetSceneGraphNodesSelected().Contains(aNode) ? " selected" : "",
				aNode.GetDepth(), aNode.GetAlphaLocal(), aNode.GetPositionLocal(), aNode.GetScaleLocal(), aNode.GetRotationLocal().eulerAngles.z,
				aNode is TTIFlipable aFlip && aFlip.GetIsFlipped() ? " flipped" : "", aNode.GetIsFavourite() ? " favourite" : "");
		}
		if (theComponent is TTCrossHair && theComponent.GetComponent<Renderer>() is Renderer aCrossRenderer)
		{
			// a crosshair of the loop matching: shown or hidden, grey or red
			aText += (aCrossRenderer.enabled ? " shown " : " hidden ") + FormatColor(aCrossRenderer.sharedMaterial.GetColor("_Color"));
		}
		if (theComponent is TTSceneGraphNodeComponent aClipPart && DORRATECAccessor.GetObject<TTSceneGraph>()?.GetSceneGraphAnimation(aClipPart.GetID()) is TTSceneGraphAnimation aClip)
		{
			// an animation clip: its kinds, where it is in its loop and the values it sets now
			TTAnimationKeyFrame[] aKeyFrames = (TTAnimationKeyFrame[])typeof(TTSceneGraphAnimation).GetField("itsKeyFrames", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aClip);
			// "loop closed" is printed when the first and last keyframes are the same by
			// IsTheSameAs.
			aText += " animation " + aKeyFrames.Length + " keyframes" + (aKeyFrames[0].IsTheSameAs(aKeyFrames[aKeyFrames.Length - 1]) ? " loop closed" : "");
			// Substring(1) drops each type name's first character, so eLinearTransformHorizontal
			// prints as LinearTransformHorizontal. Placeholder {10} (strength) comes before {5}
			// (paused). Strength is printed only when any type is at or after
			// eLinearTransformHorizontal in enum order.
			aText += string.Format(CultureInfo.InvariantCulture, " {0} time {1:0.00} of {2:0.00} offset {3:0.00} speed {4:0.##}{10}{5} pos {6} scale {7:0.###} angle {8:0.#} alpha {9:0.##} depth {11:0.###}",
				string.Join("+", aClip.GetAnimationTypes().Select(t => t.ToString().Substring(1))), aClip.GetAnimationTimeCurrent(), aClip.GetAnimationLength(),
				aClip.GetAnimationTimeOffset(), aClip.GetSpeed(), aClip.GetIsPaused() ? " paused" : "", aClip.GetPositionLocal(), aClip.GetScaleLocal(),
				aClip.GetRotationLocal().eulerAngles.z, aClip.GetAlphaLocal(),
				aClip.GetAnimationTypes().Any(t => t >= TTAnimation.eAnimationType.eLinearTransformHorizontal) ? string.Format(CultureInfo.InvariantCulture, " strength {0:0.##}", aClip.GetLinearAnimationStrength()) : "", aClip.GetDepth());
		}
		return aText;
	}

	private static string FormatColor(Color theColor)
	{
		// Prints each channel to at most two decimals, so (1, 0.5, 0.333, 1) prints as "rgba(1,
		// 0.5, 0.33, 1)".
		return string.Format(CultureInfo.InvariantCulture, "rgba({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", theColor.r, theColor.g, theColor.b, theColor.a);
	}
	#endregion
}
