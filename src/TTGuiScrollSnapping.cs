using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class TTGuiScrollSnapping : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEventSystemHandler
{
    public Transform itsScreenContainer;
    /// <summary>
    /// Snapping waits until the absolute horizontal scroll speed falls below this value.
    /// </summary>
    public float itsSnapVelocity = 300f;        // If Scrollrect Velocity.x is less then this then we move towards closest Screen Position
    public float itsSnapSpeed = 20f;            // Speed with what we snap towards Screen Position, higher == faster
    public int StartingScreen = 1;

    private ScrollRect itsScrollRect;
    /// <summary>
    /// Vector3.one marks "no target chosen yet". It can never equal a real target, since every
    /// target has y and z of 0.
    /// </summary>
    private Vector3 itsSnapTarget = new Vector3();
    private List<Vector3> itsSnapTargets = new List<Vector3>();   // Positions to snap to
    private bool itsSnap = false;                 // are we currently snapping

    //--------------------------------------------


	// Initialization
	void Start () 
    {
        itsScrollRect = gameObject.GetComponent<ScrollRect>();
        itsSnap = false;                                    // default
	}

	// Update is called once per frame
	void Update () 
    {
        if (itsSnapTargets.Count == 0)
            return;

        var aScrollVelX = Mathf.Abs(itsScrollRect.velocity.x);

        // Should we snap to a Screen
        if (itsSnap && aScrollVelX < itsSnapVelocity)
        {
            // The first slow frame after release only picks the nearest screen; movement toward it
            // starts on the next frame.
            if (itsSnapTarget == Vector3.one)       // Find what Screen position we should snap to
            {
                itsSnapTarget = FindClosestFrom(itsScreenContainer.localPosition, itsSnapTargets);
            }
            else // Go towards Screen Position
            {
                // Lerp covers itsSnapSpeed * deltaTime of the remaining gap per frame: 20 at 60
                // fps moves about a third of the way.
                itsScreenContainer.localPosition = Vector3.Lerp(itsScreenContainer.localPosition,
                    itsSnapTarget, itsSnapSpeed * Time.deltaTime);

                if (Vector3.Distance(itsScreenContainer.localPosition, itsSnapTarget) < 0.001f)
                    itsSnap = false;
            }
        }

        // Keeps the container between the first screen at x 0 and the last screen's x, so it
        // cannot be dragged past either end.
        if (itsScreenContainer.localPosition.x > 0)
            itsScreenContainer.localPosition = new Vector3(0, itsScreenContainer.localPosition.y, itsScreenContainer.localPosition.z);
        
        if (itsScreenContainer.localPosition.x < itsSnapTargets[itsSnapTargets.Count - 1].x)
        {
            itsScreenContainer.localPosition = new Vector3(itsSnapTargets[itsSnapTargets.Count - 1].x, itsScreenContainer.localPosition.y, itsScreenContainer.localPosition.z);
        }
    }

    /// <summary>
    /// Snap targets are rebuilt on every touch, so added or resized screens are picked up. This
    /// needs at least one child and a HorizontalLayoutGroup on the container.
    /// </summary>
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData theData)
    {
        itsSnapTargets.Clear();
        // Load positions over all screens
        itsSnapTarget = Vector3.one;                 // we don't want to snap

        float aSpacing = itsScreenContainer.GetComponent<HorizontalLayoutGroup>().spacing;
        int aChildCount = itsScreenContainer.childCount;
        float aScreenSizeX = itsScreenContainer.GetChild(0).GetComponent<RectTransform>().rect.width;
        
        Vector3 aPosition = Vector3.zero;

        for (int i = 0; i < aChildCount; i++)
        {
            itsSnapTargets.Add(aPosition);
            // Screens sit side by side, so each target lies one width plus spacing further left.
            // Width 400 and spacing 20 give 0, -420, -840.
            aPosition.x -= aScreenSizeX + aSpacing;
        }

        itsSnap = false;
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData theData)
    {
        // Only arms snapping; Update waits until the ScrollRect's inertia is below
        // itsSnapVelocity.
        itsSnap = true;
    }

    // Find closest Screen Position from starting position
    //--------------------------------------------
    private Vector3 FindClosestFrom(Vector3 start, List<Vector3> positions)
    {
        Vector3 myBestPosition = Vector3.zero;
        float aBestDistance = float.PositiveInfinity;

        foreach (Vector3 aPosition in itsSnapTargets)
        {
            if (Vector3.Distance(start, aPosition) < aBestDistance)
            {
                aBestDistance = Vector3.Distance(start, aPosition);
                myBestPosition = aPosition;
            }
        }

        return myBestPosition;
    }
    //--------------------------------------------
}
