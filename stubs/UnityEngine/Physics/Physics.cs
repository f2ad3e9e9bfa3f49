// Stand-in for Unity's Physics: raycasts against the boxes of enabled colliders on active objects, and the trigger check the frame loop runs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		#region Raycast
		public static bool Raycast(Ray theRay, out RaycastHit theHit)
		{
			return Raycast(theRay, out theHit, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray theRay, out RaycastHit theHit, float theMaxDistance)
		{
			return Raycast(theRay, out theHit, theMaxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray theRay, out RaycastHit theHit, float theMaxDistance, int theLayerMask)
		{
			theHit = default(RaycastHit);
			bool aFound = false;
			foreach (RaycastHit aHit in RaycastAll(theRay, theMaxDistance, theLayerMask))
			{
				if (!aFound || aHit.distance < theHit.distance)
				{
					theHit = aHit;
					aFound = true;
				}
			}
			return aFound;
		}

		public static RaycastHit[] RaycastAll(Ray theRay, float theMaxDistance = float.PositiveInfinity, int theLayerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> aHits = new List<RaycastHit>();
			Vector3 aOrigin = theRay.origin;
			Vector3 aDirection = theRay.direction;
			foreach (Collider aCollider in GetActiveColliders())
			{
				if ((theLayerMask & (1 << aCollider.gameObject.layer)) == 0)
				{
					continue;
				}
				Bounds aBounds = aCollider.bounds;
				float aDistance;
				int aAxis;
				if (IntersectSlabs(aOrigin, aDirection, aBounds.min, aBounds.max, out aDistance, out aAxis) && aDistance <= theMaxDistance)
				{
					RaycastHit aHit = new RaycastHit();
					aHit.collider = aCollider;
					aHit.distance = aDistance;
					aHit.point = aOrigin + aDirection * aDistance;
					Vector3 aNormal = Vector3.zero;
					if (aAxis == 0)
					{
						aNormal = new Vector3(-Math.Sign(aDirection.x), 0f, 0f);
					}
					if (aAxis == 1)
					{
						aNormal = new Vector3(0f, -Math.Sign(aDirection.y), 0f);
					}
					if (aAxis == 2)
					{
						aNormal = new Vector3(0f, 0f, -Math.Sign(aDirection.z));
					}
					aHit.normal = aNormal;
					aHits.Add(aHit);
				}
			}
			return aHits.ToArray();
		}

		// Slab test: the distance where the ray enters the box and the axis of the face it enters by.
		// Like Unity, a ray that starts inside a box does not hit it.
		private static bool IntersectSlabs(Vector3 theOrigin, Vector3 theDirection, Vector3 theMin, Vector3 theMax, out float theDistance, out int theAxis)
		{
			float aNear = float.NegativeInfinity;
			float aFar = float.PositiveInfinity;
			theAxis = -1;
			theDistance = 0f;
			for (int i = 0; i < 3; i++)
			{
				float aO = Axis(theOrigin, i);
				float aD = Axis(theDirection, i);
				float aMin = Axis(theMin, i);
				float aMax = Axis(theMax, i);
				if (aD == 0f)
				{
					if (aO < aMin || aO > aMax)
					{
						return false;
					}
					continue;
				}
				float aT1 = (aMin - aO) / aD;
				float aT2 = (aMax - aO) / aD;
				if (aT1 > aT2)
				{
					float aSwap = aT1;
					aT1 = aT2;
					aT2 = aSwap;
				}
				if (aT1 > aNear)
				{
					aNear = aT1;
					theAxis = i;
				}
				aFar = Math.Min(aFar, aT2);
				if (aNear > aFar)
				{
					return false;
				}
			}
			if (theAxis < 0 || aNear < 0f || aFar < 0f)
			{
				return false;
			}
			theDistance = aNear;
			return true;
		}

		private static float Axis(Vector3 theVector, int theAxis)
		{
			return theAxis == 0 ? theVector.x : (theAxis == 1 ? theVector.y : theVector.z);
		}
		#endregion

		#region Triggers
		private static HashSet<ColliderPair> itsOverlaps = new HashSet<ColliderPair>();

		// Compares the overlaps of collider boxes (at least one of the two a trigger) with the last call and sends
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
						&& Overlap(aBounds[i], aBounds[j]))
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

		private static bool Overlap(Bounds theA, Bounds theB)
		{
			Vector3 aMinA = theA.min;
			Vector3 aMaxA = theA.max;
			Vector3 aMinB = theB.min;
			Vector3 aMaxB = theB.max;
			return aMinA.x <= aMaxB.x && aMaxA.x >= aMinB.x
				&& aMinA.y <= aMaxB.y && aMaxA.y >= aMinB.y
				&& aMinA.z <= aMaxB.z && aMaxA.z >= aMinB.z;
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
