// Stand-in for Unity's Keyframe: one key of an AnimationCurve (time, value and Hermite tangents).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Holds no tangent weights or weightedMode, unlike Unity's Keyframe, so every curve evaluates
	/// as unweighted.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		private float itsTime;
		private float itsValue;
		private float itsInTangent;
		private float itsOutTangent;

		public Keyframe(float time, float value)
		{
			itsTime = time;
			itsValue = value;
			itsInTangent = 0f;
			itsOutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			itsTime = time;
			itsValue = value;
			itsInTangent = inTangent;
			itsOutTangent = outTangent;
		}

		public float time { get { return itsTime; } set { itsTime = value; } }
		public float value { get { return itsValue; } set { itsValue = value; } }
		public float inTangent { get { return itsInTangent; } set { itsInTangent = value; } }
		public float outTangent { get { return itsOutTangent; } set { itsOutTangent = value; } }
	}
}
