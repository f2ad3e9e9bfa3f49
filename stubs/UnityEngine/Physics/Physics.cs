// Stand-in for Unity's Physics: raycasts against the boxes of enabled colliders on active objects, and the trigger check the frame loop runs.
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
						&& aBounds[i].Intersects(aBounds[j]))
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
