// Stand-in for Unity's MonoBehaviour: the scripts' base; coroutines run on the engine's frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator theRoutine)
		{
			return Engine.StartCoroutine(this, theRoutine);
		}

		public Coroutine StartCoroutine(string theMethodName)
		{
			return StartCoroutine(theMethodName, null);
		}

		public Coroutine StartCoroutine(string theMethodName, object theValue)
		{
			for (System.Type aType = GetType(); aType != null; aType = aType.BaseType)
			{
				foreach (MethodInfo aMethod in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (aMethod.Name != theMethodName || !typeof(IEnumerator).IsAssignableFrom(aMethod.ReturnType))
					{
						continue;
					}
					int aCount = aMethod.GetParameters().Length;
					if (aCount == 0)
					{
						return StartCoroutine((IEnumerator)aMethod.Invoke(this, null));
					}
					if (aCount == 1)
					{
						return StartCoroutine((IEnumerator)aMethod.Invoke(this, new object[] { theValue }));
					}
				}
			}
			Debug.LogError("Coroutine '" + theMethodName + "' couldn't be started!");
			return null;
		}
	}
}
