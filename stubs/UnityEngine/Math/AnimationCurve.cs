// Stand-in for Unity's AnimationCurve: keys evaluated by Hermite interpolation of their tangents, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> itsKeys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return itsKeys.ToArray(); }
			set
			{
				itsKeys = new List<Keyframe>(value ?? new Keyframe[0]);
				itsKeys.Sort((theA, theB) => theA.time.CompareTo(theB.time));
			}
		}

		/// <summary>
		/// Times outside the keys always clamp to the end values, as this stub has no preWrapMode
		/// or postWrapMode; in Unity those can loop or ping-pong instead.
		/// </summary>
		public float Evaluate(float time)
		{
			int aCount = itsKeys.Count;
			if (aCount == 0)
			{
				return 0f;
			}
			if (aCount == 1 || time <= itsKeys[0].time)
			{
				return itsKeys[0].value;
			}
			if (time >= itsKeys[aCount - 1].time)
			{
				return itsKeys[aCount - 1].value;
			}
			int anIndex = 0;
			while (anIndex < aCount - 2 && time >= itsKeys[anIndex + 1].time)
			{
				anIndex++;
			}
			Keyframe aKey0 = itsKeys[anIndex];
			Keyframe aKey1 = itsKeys[anIndex + 1];
			float aDeltaTime = aKey1.time - aKey0.time;
			if (aDeltaTime <= 0f)
			{
				return aKey1.value;
			}
			float aTangent0 = aKey0.outTangent;
			float aTangent1 = aKey1.inTangent;
			if (float.IsInfinity(aTangent0) || float.IsInfinity(aTangent1))
			{
				return aKey0.value;
			}
			float aS = (time - aKey0.time) / aDeltaTime;
			float aS2 = aS * aS;
			float aS3 = aS2 * aS;
			float aH00 = 2f * aS3 - 3f * aS2 + 1f;
			float aH10 = aS3 - 2f * aS2 + aS;
			float aH01 = -2f * aS3 + 3f * aS2;
			float aH11 = aS3 - aS2;
			return aH00 * aKey0.value + aH10 * aDeltaTime * aTangent0 + aH01 * aKey1.value + aH11 * aDeltaTime * aTangent1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float aTangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, aTangent), new Keyframe(timeEnd, valueEnd, aTangent, 0f));
		}
	}
}
