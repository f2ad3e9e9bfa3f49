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
		easeOutExpo, linear, easeInOutElastic, punch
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
			// A name outside the four members here makes Enum.Parse throw; iTween itself knows
			// many more ease types, such as easeInQuad.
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
		// Any "ignoretimescale" entry is ignored: time always advances by Time.deltaTime, whereas
		// iTween can run on unscaled time when asked.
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
		// A "looptype" entry is ignored and the tween always ends here; iTween can loop or
		// ping-pong instead.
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
		// On Stop as well the scale goes back to its start here; iTween's Stop just removes the
		// tween and leaves the scale where it is.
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
			case EaseType.easeInOutElastic:
				return theStart + aChange * (theValue < 0.5f ? ElasticIn(2f * theValue) / 2f : 1f - ElasticIn(2f - 2f * theValue) / 2f);
			case EaseType.punch:
				return theStart + Punch(aChange, theValue);
			default:
				// easeOutExpo, the default
				return theStart + aChange * (theValue == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * theValue));
		}
	}

	private static float ElasticIn(float theValue)
	{
		if (theValue <= 0f || theValue >= 1f)
		{
			return Mathf.Clamp01(theValue);
		}
		return -Mathf.Pow(2f, 10f * theValue - 10f) * Mathf.Sin((theValue * 10f - 10.75f) * (2f * Mathf.PI / 3f));
	}

	#endregion
}
