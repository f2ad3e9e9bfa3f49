// Stand-in for the iTween asset: ValueTo and PunchScale as a component on the target that runs over frames
// (time, delay, easetype) and calls the named "onupdate"/"oncomplete" methods by reflection, then removes itself.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	private enum Kind { Value, PunchScale }

	private Kind itsKind;
	private Hashtable itsArgs;
	private float itsTime = 1f;
	private float itsDelay;
	private float itsElapsed;
	private EaseType itsEaseType = EaseType.easeOutExpo;
	private object itsFrom;
	private object itsTo;
	private Vector3 itsStartScale;
	private bool itsIsStarted;
	private bool itsIsDone;

	#region Calls

	public static Hashtable Hash(params object[] args)
	{
		Hashtable aTable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			aTable.Add(args[i], args[i + 1]);
		}
		return aTable;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Value);
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.PunchScale);
	}

	public static void Stop(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween aTween in target.GetComponents<iTween>())
		{
			aTween.Finish(false);
		}
	}

	public static void Stop()
	{
		foreach (iTween aTween in FindObjectsOfType<iTween>())
		{
			aTween.Finish(false);
		}
	}

	#endregion

	private static void Launch(GameObject theTarget, Hashtable theArgs, Kind theKind)
	{
		if (theTarget == null || theArgs == null)
		{
			return;
		}
		Hashtable aArgs = new Hashtable();
		foreach (DictionaryEntry aEntry in theArgs)
		{
			aArgs[aEntry.Key.ToString().ToLowerInvariant()] = aEntry.Value;
		}
		iTween aTween = theTarget.AddComponent<iTween>();
		aTween.itsKind = theKind;
		aTween.itsArgs = aArgs;
		if (aArgs.Contains("time"))
		{
			aTween.itsTime = Convert.ToSingle(aArgs["time"]);
		}
		if (aArgs.Contains("delay"))
		{
			aTween.itsDelay = Convert.ToSingle(aArgs["delay"]);
		}
		if (aArgs.Contains("easetype"))
		{
			object aEase = aArgs["easetype"];
			aTween.itsEaseType = aEase is EaseType ? (EaseType)aEase : (EaseType)Enum.Parse(typeof(EaseType), aEase.ToString(), true);
		}
		else if (theKind == Kind.PunchScale)
		{
			aTween.itsEaseType = EaseType.punch;
		}
		aTween.itsFrom = aArgs["from"];
		aTween.itsTo = aArgs["to"];
	}

	void Update()
	{
		if (itsIsDone || itsArgs == null)
		{
			return;
		}
		itsElapsed += Time.deltaTime;
		if (itsElapsed < itsDelay)
		{
			return;
		}
		if (!itsIsStarted)
		{
			itsIsStarted = true;
			itsStartScale = transform.localScale;
			Callback("onstart");
		}
		float aPercent = itsTime > 0f ? Mathf.Clamp01((itsElapsed - itsDelay) / itsTime) : 1f;
		Apply(aPercent);
		Callback("onupdate", CurrentValue(aPercent));
		if (aPercent >= 1f)
		{
			Finish(true);
		}
	}

	private void Finish(bool theCallComplete)
	{
		if (itsIsDone)
		{
			return;
		}
		itsIsDone = true;
		if (itsKind == Kind.PunchScale && itsIsStarted)
		{
			transform.localScale = itsStartScale;
		}
		if (theCallComplete)
		{
			Callback("oncomplete");
		}
		Destroy(this);
	}

	private void Apply(float thePercent)
	{
		if (itsKind != Kind.PunchScale)
		{
			return;
		}
		Vector3 aAmount = itsArgs.Contains("amount") ? (Vector3)itsArgs["amount"] : Vector3.zero;
		Vector3 aPunch = new Vector3(Punch(aAmount.x, thePercent), Punch(aAmount.y, thePercent), Punch(aAmount.z, thePercent));
		transform.localScale = itsStartScale + aPunch;
	}

	private object CurrentValue(float thePercent)
	{
		if (itsKind != Kind.Value || itsFrom == null || itsTo == null)
		{
			return null;
		}
		if (itsFrom is Vector2 && itsTo is Vector2)
		{
			Vector2 aFrom = (Vector2)itsFrom;
			Vector2 aTo = (Vector2)itsTo;
			return new Vector2(Ease(aFrom.x, aTo.x, thePercent), Ease(aFrom.y, aTo.y, thePercent));
		}
		if (itsFrom is Vector3 && itsTo is Vector3)
		{
			Vector3 aFrom = (Vector3)itsFrom;
			Vector3 aTo = (Vector3)itsTo;
			return new Vector3(Ease(aFrom.x, aTo.x, thePercent), Ease(aFrom.y, aTo.y, thePercent), Ease(aFrom.z, aTo.z, thePercent));
		}
		if (itsFrom is Color && itsTo is Color)
		{
			Color aFrom = (Color)itsFrom;
			Color aTo = (Color)itsTo;
			return new Color(Ease(aFrom.r, aTo.r, thePercent), Ease(aFrom.g, aTo.g, thePercent), Ease(aFrom.b, aTo.b, thePercent), Ease(aFrom.a, aTo.a, thePercent));
		}
		return Ease(Convert.ToSingle(itsFrom), Convert.ToSingle(itsTo), thePercent);
	}

	// Calls the named method on every component of the callback target (like SendMessage), with the value if it takes one.
	private void Callback(string theKey, object theValue = null)
	{
		if (!itsArgs.Contains(theKey))
		{
			return;
		}
		object aMethod = itsArgs[theKey];
		GameObject aTarget = itsArgs.Contains(theKey + "target") ? itsArgs[theKey + "target"] as GameObject : gameObject;
		if (itsArgs.Contains(theKey + "params"))
		{
			theValue = itsArgs[theKey + "params"];
		}
		if (aMethod is Action<object> aAction)
		{
			aAction(theValue);
			return;
		}
		if (aTarget == null || aMethod == null)
		{
			return;
		}
		string aName = aMethod.ToString();
		foreach (MonoBehaviour aComponent in aTarget.GetComponents<MonoBehaviour>())
		{
			for (Type aType = aComponent.GetType(); aType != null && aType != typeof(MonoBehaviour); aType = aType.BaseType)
			{
				MethodInfo aFound = null;
				foreach (MethodInfo aInfo in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (aInfo.Name == aName && aInfo.GetParameters().Length <= 1)
					{
						aFound = aInfo;
						break;
					}
				}
				if (aFound != null)
				{
					aFound.Invoke(aComponent, aFound.GetParameters().Length == 0 ? null : new object[] { theValue });
					break;
				}
			}
		}
	}

	#region Easing

	private static float Punch(float theAmplitude, float theValue)
	{
		if (theValue == 0f || theValue == 1f)
		{
			return 0f;
		}
		float aPeriod = 0.3f;
		return theAmplitude * Mathf.Pow(2f, -10f * theValue) * Mathf.Sin(theValue * (2f * Mathf.PI) / aPeriod);
	}

	private float Ease(float theStart, float theEnd, float theValue)
	{
		float aChange = theEnd - theStart;
		switch (itsEaseType)
		{
			case EaseType.linear:
				return theStart + aChange * theValue;
			case EaseType.easeInQuad:
			case EaseType.easeInCubic:
			case EaseType.easeInQuart:
			case EaseType.easeInQuint:
				return theStart + aChange * Mathf.Pow(theValue, Power(itsEaseType));
			case EaseType.easeOutQuad:
			case EaseType.easeOutCubic:
			case EaseType.easeOutQuart:
			case EaseType.easeOutQuint:
				return theStart + aChange * (1f - Mathf.Pow(1f - theValue, Power(itsEaseType)));
			case EaseType.easeInOutQuad:
			case EaseType.easeInOutCubic:
			case EaseType.easeInOutQuart:
			case EaseType.easeInOutQuint:
			{
				int aPower = Power(itsEaseType);
				float aEased = theValue < 0.5f ? Mathf.Pow(2f * theValue, aPower) / 2f : 1f - Mathf.Pow(2f - 2f * theValue, aPower) / 2f;
				return theStart + aChange * aEased;
			}
			case EaseType.easeInSine:
				return theStart + aChange * (1f - Mathf.Cos(theValue * Mathf.PI / 2f));
			case EaseType.easeOutSine:
				return theStart + aChange * Mathf.Sin(theValue * Mathf.PI / 2f);
			case EaseType.easeInOutSine:
				return theStart + aChange * (1f - Mathf.Cos(theValue * Mathf.PI)) / 2f;
			case EaseType.easeInExpo:
				return theStart + aChange * (theValue == 0f ? 0f : Mathf.Pow(2f, 10f * (theValue - 1f)));
			case EaseType.easeOutExpo:
				return theStart + aChange * (theValue == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * theValue));
			case EaseType.easeInOutExpo:
				if (theValue == 0f || theValue == 1f)
				{
					return theStart + aChange * theValue;
				}
				return theStart + aChange * (theValue < 0.5f ? Mathf.Pow(2f, 20f * theValue - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * theValue + 10f)) / 2f);
			case EaseType.easeInCirc:
				return theStart + aChange * (1f - Mathf.Sqrt(1f - theValue * theValue));
			case EaseType.easeOutCirc:
				return theStart + aChange * Mathf.Sqrt(1f - (theValue - 1f) * (theValue - 1f));
			case EaseType.easeInOutCirc:
				return theStart + aChange * (theValue < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * theValue * theValue)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * theValue + 2f, 2f)) + 1f) / 2f);
			case EaseType.easeInBack:
				return theStart + aChange * (2.70158f * theValue * theValue * theValue - 1.70158f * theValue * theValue);
			case EaseType.easeOutBack:
			{
				float aT = theValue - 1f;
				return theStart + aChange * (1f + 2.70158f * aT * aT * aT + 1.70158f * aT * aT);
			}
			case EaseType.easeInOutBack:
			{
				float aC2 = 1.70158f * 1.525f;
				float aEased = theValue < 0.5f ? Mathf.Pow(2f * theValue, 2f) * ((aC2 + 1f) * 2f * theValue - aC2) / 2f
					: (Mathf.Pow(2f * theValue - 2f, 2f) * ((aC2 + 1f) * (theValue * 2f - 2f) + aC2) + 2f) / 2f;
				return theStart + aChange * aEased;
			}
			case EaseType.easeInBounce:
				return theStart + aChange * (1f - Bounce(1f - theValue));
			case EaseType.easeOutBounce:
				return theStart + aChange * Bounce(theValue);
			case EaseType.easeInOutBounce:
				return theStart + aChange * (theValue < 0.5f ? (1f - Bounce(1f - 2f * theValue)) / 2f : (1f + Bounce(2f * theValue - 1f)) / 2f);
			case EaseType.easeInElastic:
				return theStart + aChange * ElasticIn(theValue);
			case EaseType.easeOutElastic:
				return theStart + aChange * (1f - ElasticIn(1f - theValue));
			case EaseType.easeInOutElastic:
				return theStart + aChange * (theValue < 0.5f ? ElasticIn(2f * theValue) / 2f : 1f - ElasticIn(2f - 2f * theValue) / 2f);
			case EaseType.punch:
				return theStart + Punch(aChange, theValue);
			default:
				// spring and anything else: a smooth ease out.
				return theStart + aChange * (1f - Mathf.Pow(1f - theValue, 3));
		}
	}

	private static int Power(EaseType theType)
	{
		string aName = theType.ToString();
		return aName.EndsWith("Quad") ? 2 : aName.EndsWith("Cubic") ? 3 : aName.EndsWith("Quart") ? 4 : 5;
	}

	private static float ElasticIn(float theValue)
	{
		if (theValue <= 0f || theValue >= 1f)
		{
			return Mathf.Clamp01(theValue);
		}
		return -Mathf.Pow(2f, 10f * theValue - 10f) * Mathf.Sin((theValue * 10f - 10.75f) * (2f * Mathf.PI / 3f));
	}

	private static float Bounce(float theValue)
	{
		if (theValue < 1f / 2.75f)
		{
			return 7.5625f * theValue * theValue;
		}
		if (theValue < 2f / 2.75f)
		{
			theValue -= 1.5f / 2.75f;
			return 7.5625f * theValue * theValue + 0.75f;
		}
		if (theValue < 2.5f / 2.75f)
		{
			theValue -= 2.25f / 2.75f;
			return 7.5625f * theValue * theValue + 0.9375f;
		}
		theValue -= 2.625f / 2.75f;
		return 7.5625f * theValue * theValue + 0.984375f;
	}

	#endregion
}
