using System.Collections.Generic;

/// <summary>
/// Registry of every DORRATECObject that has been awoken. Objects stay registered when their GameObject is
/// deactivated; destroyed objects are skipped and dropped.
/// </summary>
public static class DORRATECAccessor
{
	#region PRIVATE

	private static List<DORRATECObject> itsObjects = new List<DORRATECObject>();

	private static void RemoveDestroyed()
	{
		itsObjects.RemoveAll(anObject => anObject == null);
	}

	#endregion

	#region PUBLIC

	public static void AddObject(DORRATECObject theObject)
	{
		if (!itsObjects.Contains(theObject))
		{
			itsObjects.Add(theObject);
		}
	}

	/// <summary>
	/// The first registered, not destroyed object assignable to T, else null.
	/// </summary>
	public static T GetObject<T>() where T : class
	{
		for (int i = 0; i < itsObjects.Count; i++)
		{
			DORRATECObject anObject = itsObjects[i];
			if (anObject == null)
			{
				continue;
			}
			T aResult = anObject as T;
			if (aResult != null)
			{
				return aResult;
			}
		}
		return null;
	}

	/// <summary>
	/// Every registered, not destroyed object assignable to T.
	/// </summary>
	public static List<T> GetObjects<T>() where T : class
	{
		RemoveDestroyed();
		List<T> aResults = new List<T>();
		foreach (DORRATECObject anObject in itsObjects)
		{
			T aResult = anObject as T;
			if (aResult != null)
			{
				aResults.Add(aResult);
			}
		}
		return aResults;
	}

	/// <summary>
	/// Forgets every registered object (a new scene starts).
	/// </summary>
	public static void Clear()
	{
		itsObjects.Clear();
	}

	#endregion
}
