// Stand-in for Unity's Physics: raycasts against the boxes of enabled colliders on active objects, and the trigger check the frame loop runs
// (a MeshCollider by its mesh's triangles, other colliders by their boxes).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		#region Raycast
		// The nearest box the ray enters; like Unity, a ray that starts inside a box does not hit it.
		public static bool Raycast(Ray theRay, out RaycastHit theHit, float theMaxDistance, int theLayerMask)
		{
			theHit = default(RaycastHit);
			bool aFound = false;
			foreach (Collider aCollider in GetActiveColliders())
			{
				Bounds aBounds = aCollider.bounds;
				float aDistance;
				if ((theLayerMask & (1 << aCollider.gameObject.layer)) != 0 && !aBounds.Contains(theRay.origin)
					&& aBounds.IntersectRay(theRay, out aDistance) && aDistance <= theMaxDistance && (!aFound || aDistance < theHit.distance))
				{
					theHit.collider = aCollider;
					theHit.distance = aDistance;
					aFound = true;
				}
			}
			return aFound;
		}
		#endregion

		#region Triggers
		private static HashSet<ColliderPair> itsOverlaps = new HashSet<ColliderPair>();

		// Compares the overlaps of colliders (at least one of the two a trigger) with the last call and sends
		// OnTriggerEnter / OnTriggerStay / OnTriggerExit(Collider) to the components of both objects (through Engine.SendMessage).
		// Like Unity, a pair that ends because a collider was disabled or destroyed gets no OnTriggerExit.
		public static void SimulateTriggers()
		{
			List<Collider> aColliders = GetActiveColliders();
			Bounds[] aBounds = new Bounds[aColliders.Count];
			for (int i = 0; i < aColliders.Count; i++)
			{
				aBounds[i] = aColliders[i].bounds;
			}
			HashSet<ColliderPair> aOverlaps = new HashSet<ColliderPair>();
			for (int i = 0; i < aColliders.Count; i++)
			{
				for (int j = i + 1; j < aColliders.Count; j++)
				{
					if ((aColliders[i].isTrigger || aColliders[j].isTrigger)
						&& aColliders[i].gameObject != aColliders[j].gameObject
						&& aBounds[i].Intersects(aBounds[j]) && Touches(aColliders[i], aBounds[j]) && Touches(aColliders[j], aBounds[i]))
					{
						aOverlaps.Add(new ColliderPair(aColliders[i], aColliders[j]));
					}
				}
			}
			HashSet<Collider> aActive = new HashSet<Collider>(aColliders, ReferenceComparer.itsInstance);
			List<ColliderPair> aExits = new List<ColliderPair>();
			foreach (ColliderPair aPair in itsOverlaps)
			{
				if (!aOverlaps.Contains(aPair) && aActive.Contains(aPair.itsA) && aActive.Contains(aPair.itsB))
				{
					aExits.Add(aPair);
				}
			}
			HashSet<ColliderPair> aLastSet = itsOverlaps;
			itsOverlaps = aOverlaps;
			foreach (ColliderPair aPair in aOverlaps)
			{
				Send(aPair, aLastSet.Contains(aPair) ? "OnTriggerStay" : "OnTriggerEnter");
			}
			foreach (ColliderPair aPair in aExits)
			{
				Send(aPair, "OnTriggerExit");
			}
		}

		// Unity tests a (not convex) MeshCollider by its triangles: true when theCollider is no MeshCollider or one of its mesh's
		// triangles, in world space, touches theBox.
		private static bool Touches(Collider theCollider, Bounds theBox)
		{
			Mesh aMesh = theCollider is MeshCollider aMeshCollider ? aMeshCollider.sharedMesh : null;
			if (aMesh == null)
			{
				return true;
			}
			Vector3[] aVertices = aMesh.vertices;
			for (int i = 0; i < aVertices.Length; i++)
			{
				aVertices[i] = theCollider.transform.TransformPoint(aVertices[i]) - theBox.center;
			}
			int[] aTriangles = aMesh.triangles;
			for (int i = 0; i + 2 < aTriangles.Length; i += 3)
			{
				if (TriangleTouchesBox(aVertices[aTriangles[i]], aVertices[aTriangles[i + 1]], aVertices[aTriangles[i + 2]], theBox.extents))
				{
					return true;
				}
			}
			return false;
		}

		// Separating axes (corners relative to the box's centre): the box's axes, the triangle's normal and the crosses of its
		// edges with the box's axes; the two touch when none of them separates them.
		private static bool TriangleTouchesBox(Vector3 theA, Vector3 theB, Vector3 theC, Vector3 theExtents)
		{
			Vector3[] aBoxAxes = { Vector3.right, Vector3.up, Vector3.forward };
			List<Vector3> aAxes = new List<Vector3>(aBoxAxes) { Vector3.Cross(theB - theA, theC - theB) };
			foreach (Vector3 aBoxAxis in aBoxAxes)
			{
				aAxes.Add(Vector3.Cross(theB - theA, aBoxAxis));
				aAxes.Add(Vector3.Cross(theC - theB, aBoxAxis));
				aAxes.Add(Vector3.Cross(theA - theC, aBoxAxis));
			}
			foreach (Vector3 aAxis in aAxes)
			{
				float aRadius = theExtents.x * Mathf.Abs(aAxis.x) + theExtents.y * Mathf.Abs(aAxis.y) + theExtents.z * Mathf.Abs(aAxis.z);
				float aA = Vector3.Dot(theA, aAxis);
				float aB = Vector3.Dot(theB, aAxis);
				float aC = Vector3.Dot(theC, aAxis);
				if (Mathf.Min(aA, Mathf.Min(aB, aC)) > aRadius || Mathf.Max(aA, Mathf.Max(aB, aC)) < -aRadius)
				{
					return false;
				}
			}
			return true;
		}

		private static void Send(ColliderPair thePair, string theMessage)
		{
			SendTo(thePair.itsA, thePair.itsB, theMessage);
			SendTo(thePair.itsB, thePair.itsA, theMessage);
		}

		private static void SendTo(Collider theReceiver, Collider theOther, string theMessage)
		{
			if (theReceiver == null || theOther == null)
			{
				return;
			}
			Engine.SendMessage(theReceiver.gameObject, theMessage, theOther);
		}
		#endregion

		// Enabled colliders on active objects, not destroyed.
		private static List<Collider> GetActiveColliders()
		{
			List<Collider> aResult = new List<Collider>();
			foreach (Collider aCollider in Object.FindObjectsOfType<Collider>())
			{
				if (aCollider != null && aCollider.enabled && aCollider.gameObject.activeInHierarchy)
				{
					aResult.Add(aCollider);
				}
			}
			return aResult;
		}

		#region Pairs
		private struct ColliderPair : IEquatable<ColliderPair>
		{
			public readonly Collider itsA;
			public readonly Collider itsB;

			public ColliderPair(Collider theA, Collider theB)
			{
				itsA = theA;
				itsB = theB;
			}

			public bool Equals(ColliderPair theOther)
			{
				return (ReferenceEquals(itsA, theOther.itsA) && ReferenceEquals(itsB, theOther.itsB))
					|| (ReferenceEquals(itsA, theOther.itsB) && ReferenceEquals(itsB, theOther.itsA));
			}

			public override bool Equals(object theOther)
			{
				return theOther is ColliderPair && Equals((ColliderPair)theOther);
			}

			public override int GetHashCode()
			{
				return RuntimeHelpers.GetHashCode(itsA) ^ RuntimeHelpers.GetHashCode(itsB);
			}
		}

		private class ReferenceComparer : IEqualityComparer<Collider>
		{
			public static readonly ReferenceComparer itsInstance = new ReferenceComparer();

			public bool Equals(Collider theA, Collider theB)
			{
				return ReferenceEquals(theA, theB);
			}

			public int GetHashCode(Collider theCollider)
			{
				return RuntimeHelpers.GetHashCode(theCollider);
			}
		}
		#endregion
	}
}
