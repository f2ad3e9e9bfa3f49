// Stand-in for Unity's player loop: tracks GameObjects and Components, sends MonoBehaviour messages, runs coroutines, Destroy, Instantiate and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly List<GameObject> itsGameObjects = new List<GameObject>();
		private static readonly List<Component> itsComponents = new List<Component>();
		private static readonly List<EngineCoroutine> itsCoroutines = new List<EngineCoroutine>();
		private static readonly List<KeyValuePair<Object, float>> itsDestroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly List<Action> itsFrameHooks = new List<Action>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> itsMessageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		private static int itsSuspendDepth;
		private static bool itsNeedsCompacting;

		// Set by Application.Quit: the player ends its loop.
		public static bool IsQuitRequested { get; set; }

		// Every exception a message, coroutine or hook threw (Unity logs them and goes on); tests can check it is empty.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		#region Run
		// One frame: Time advances 1/60 s; frame hooks, pending Starts, Update, coroutines, LateUpdate, OnRenderObject, end-of-frame
		// coroutines, then the Destroy queue and the end of Input's one-frame states.
		public static void RunFrame()
		{
			Time.Advance();
			foreach (Action aHook in itsFrameHooks.ToArray())
			{
				try
				{
					aHook();
				}
				catch (Exception anException)
				{
					Report(anException);
				}
			}
			Physics.SimulateTriggers();
			Component[] aComponents = itsComponents.ToArray();
			foreach (Component aComponent in aComponents)
			{
				if (!aComponent.itsIsDestroyed && aComponent.itsIsEnabledCalled && !aComponent.itsIsStarted)
				{
					aComponent.itsIsStarted = true;
					SendMessage(aComponent, "Start");
				}
			}
			// No FixedUpdate is ever sent and no fixed-step loop runs here. Unity calls
			// FixedUpdate on its own timestep before Update, so code that relies on it does
			// nothing in this loop.
			SendToRunning(aComponents, "Update");
			ResumeCoroutines(false);
			SendToRunning(aComponents, "LateUpdate");
			Camera.RenderTextureCameras(aComponents);
			SendToRunning(aComponents, "OnRenderObject");
			ResumeCoroutines(true);
			// Destroyed objects are removed only here, after OnRenderObject. Unity destroys them
			// after the Update loop and before rendering, so an object destroyed during the frame
			// still gets OnRenderObject here.
			ProcessDestroyQueue();
			Input.EndFrame();
			Compact();
		}

		// Called at the start of every frame (for engine parts that Unity updates without a script, e.g. networking); kept over Reset.
		public static void AddFrameHook(Action theHook)
		{
			if (!itsFrameHooks.Contains(theHook))
			{
				itsFrameHooks.Add(theHook);
			}
		}

		private static void SendToRunning(Component[] theComponents, string theMessage)
		{
			foreach (Component aComponent in theComponents)
			{
				if (!aComponent.itsIsDestroyed && aComponent.itsIsEnabledCalled && aComponent.itsIsStarted)
				{
					SendMessage(aComponent, theMessage);
				}
			}
		}

		// Forgets all objects, coroutines and queued destroys; Time, Input, Screen, Application settings and PlayerPrefs start anew.
		public static void Reset()
		{
			foreach (Component aComponent in itsComponents)
			{
				aComponent.itsIsDestroyed = true;
			}
			foreach (GameObject aGameObject in itsGameObjects)
			{
				aGameObject.itsIsDestroyed = true;
			}
			itsGameObjects.Clear();
			itsComponents.Clear();
			itsCoroutines.Clear();
			itsDestroyQueue.Clear();
			itsSuspendDepth = 0;
			IsQuitRequested = false;
			Exceptions.Clear();
			Time.Reset();
			Input.Reset();
			UnityEngine.EventSystems.PointerInput.Reset();
			UnityEngine.Networking.NetworkTransportPump.Reset();
			Screen.Reset();
			Display.Reset();
			PlayerPrefs.Reset();
		}
		#endregion

		#region Scene loading
		// While a scene loads, AddComponent does not Awake; EndSceneLoad Awakes every active component (all Awakes first, in creation
		// order), then sends OnEnable; Start comes with the first frame.
		public static void BeginSceneLoad()
		{
			itsSuspendDepth++;
		}

		public static void EndSceneLoad()
		{
			itsSuspendDepth--;
			if (itsSuspendDepth > 0)
			{
				return;
			}
			itsSuspendDepth = 0;
			foreach (Component aComponent in itsComponents.ToArray())
			{
				if (!aComponent.itsIsDestroyed && !aComponent.itsIsAwoken && aComponent.itsGameObject.activeInHierarchy)
				{
					aComponent.itsIsAwoken = true;
					SendMessage(aComponent, "Awake");
				}
			}
			foreach (Component aComponent in itsComponents.ToArray())
			{
				RefreshComponent(aComponent);
			}
		}
		#endregion

		#region Objects
		internal static void RegisterGameObject(GameObject theGameObject)
		{
			itsGameObjects.Add(theGameObject);
		}

		internal static void AttachComponent(GameObject theGameObject, Component theComponent)
		{
			theComponent.itsGameObject = theGameObject;
			theGameObject.itsComponents.Add(theComponent);
			itsComponents.Add(theComponent);
		}

		// The live GameObjects in creation order.
		public static List<GameObject> GetAllGameObjects()
		{
			List<GameObject> aResult = new List<GameObject>();
			foreach (GameObject aGameObject in itsGameObjects)
			{
				if (!aGameObject.itsIsDestroyed)
				{
					aResult.Add(aGameObject);
				}
			}
			return aResult;
		}

		internal static Component[] GetComponentsSnapshot()
		{
			return itsComponents.ToArray();
		}

		internal static Component AddComponent(GameObject theGameObject, Type theType)
		{
			if (theType == typeof(Transform))
			{
				return theGameObject.itsTransform;
			}
			if (theType == typeof(RectTransform))
			{
				return ReplaceWithRectTransform(theGameObject);
			}
			if (theType.IsAbstract || !typeof(Component).IsAssignableFrom(theType))
			{
				Debug.LogError("AddComponent: cannot add " + theType.Name + " to " + theGameObject.name);
				return null;
			}
			foreach (RequireComponent aRequire in theType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type aRequired in new Type[] { aRequire.m_Type0, aRequire.m_Type1, aRequire.m_Type2 })
				{
					if (aRequired != null && theGameObject.GetComponent(aRequired) == null)
					{
						AddComponent(theGameObject, aRequired);
					}
				}
			}
			Component aComponent = (Component)Activator.CreateInstance(theType, true);
			AttachComponent(theGameObject, aComponent);
			RefreshComponent(aComponent);
			return aComponent;
		}

		private static RectTransform ReplaceWithRectTransform(GameObject theGameObject)
		{
			Transform anOld = theGameObject.itsTransform;
			if (anOld is RectTransform anExisting)
			{
				return anExisting;
			}
			RectTransform aNew = new RectTransform();
			aNew.itsGameObject = theGameObject;
			aNew.TakeOver(anOld);
			int anIndex = theGameObject.itsComponents.IndexOf(anOld);
			theGameObject.itsComponents[anIndex] = aNew;
			theGameObject.itsTransform = aNew;
			anOld.itsIsDestroyed = true;
			itsComponents.Add(aNew);
			itsNeedsCompacting = true;
			return aNew;
		}
		#endregion

		#region Messages
		// Brings a component's Awake/OnEnable/OnDisable state in line with its object's activeInHierarchy and its enabled flag.
		internal static void RefreshComponent(Component theComponent)
		{
			if (itsSuspendDepth > 0 || theComponent.itsIsDestroyed || ReferenceEquals(theComponent.itsGameObject, null))
			{
				return;
			}
			GameObject aGameObject = theComponent.itsGameObject;
			if (aGameObject.activeInHierarchy)
			{
				if (!theComponent.itsIsAwoken)
				{
					theComponent.itsIsAwoken = true;
					SendMessage(theComponent, "Awake");
				}
				bool anIsEnabled = IsEnabled(theComponent);
				if (anIsEnabled && !theComponent.itsIsEnabledCalled && !theComponent.itsIsDestroyed && aGameObject.activeInHierarchy)
				{
					theComponent.itsIsEnabledCalled = true;
					SendMessage(theComponent, "OnEnable");
				}
				else if (!anIsEnabled && theComponent.itsIsEnabledCalled)
				{
					theComponent.itsIsEnabledCalled = false;
					SendMessage(theComponent, "OnDisable");
				}
			}
			else
			{
				if (theComponent.itsIsEnabledCalled)
				{
					theComponent.itsIsEnabledCalled = false;
					SendMessage(theComponent, "OnDisable");
				}
				if (theComponent is MonoBehaviour aBehaviour)
				{
					StopCoroutines(aBehaviour);
				}
			}
		}

		// Does RefreshComponent for the object and everything under it (after SetActive, SetParent, Instantiate).
		internal static void RefreshActivation(GameObject theGameObject)
		{
			if (itsSuspendDepth > 0 || ReferenceEquals(theGameObject, null) || theGameObject.itsIsDestroyed)
			{
				return;
			}
			foreach (Component aComponent in theGameObject.itsComponents.ToArray())
			{
				RefreshComponent(aComponent);
			}
			foreach (Transform aChild in theGameObject.itsTransform.itsChildren.ToArray())
			{
				RefreshActivation(aChild.itsGameObject);
			}
		}

		private static bool IsEnabled(Component theComponent)
		{
			return !(theComponent is Behaviour aBehaviour) || aBehaviour.itsEnabled;
		}

		// The most derived declaration of the message (private or public) with the given number of parameters.
		private static MethodInfo FindMessage(Type theType, string theMessage, int theParameterCount)
		{
			Dictionary<string, MethodInfo> aMessages;
			if (!itsMessageCache.TryGetValue(theType, out aMessages))
			{
				aMessages = new Dictionary<string, MethodInfo>();
				itsMessageCache[theType] = aMessages;
			}
			MethodInfo aMethod;
			if (aMessages.TryGetValue(theMessage, out aMethod))
			{
				return aMethod;
			}
			for (Type aType = theType; aType != null && aType != typeof(Component) && aType != typeof(Object); aType = aType.BaseType)
			{
				foreach (MethodInfo aCandidate in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (aCandidate.Name == theMessage && aCandidate.GetParameters().Length == theParameterCount && !aCandidate.IsGenericMethodDefinition)
					{
						aMethod = aCandidate;
						break;
					}
				}
				if (aMethod != null)
				{
					break;
				}
			}
			aMessages[theMessage] = aMethod;
			return aMethod;
		}

		// Sends a message to one component if it has it (exceptions are logged, as Unity does); an IEnumerator result runs as coroutine.
		public static void SendMessage(Component theComponent, string theMessage, params object[] theArguments)
		{
			if (ReferenceEquals(theComponent, null) || theComponent.itsIsDestroyed)
			{
				return;
			}
			int aCount = theArguments == null ? 0 : theArguments.Length;
			MethodInfo aMethod = FindMessage(theComponent.GetType(), theMessage, aCount);
			if (aMethod == null)
			{
				return;
			}
			object aResult;
			try
			{
				aResult = aMethod.Invoke(theComponent, aCount == 0 ? null : theArguments);
			}
			catch (TargetInvocationException anException)
			{
				Report(anException.InnerException ?? anException);
				return;
			}
			catch (Exception anException)
			{
				Report(anException);
				return;
			}
			// Any message that returns an IEnumerator runs as a coroutine here, including Update
			// and LateUpdate. Unity allows this for Start but does not run Update or LateUpdate as
			// coroutines.
			if (aResult is IEnumerator aRoutine && theComponent is MonoBehaviour aBehaviour)
			{
				StartCoroutine(aBehaviour, aRoutine);
			}
		}

		// Sends a message to every enabled component of an active object (e.g. OnTriggerEnter, OnPreRender from other engine parts).
		public static void SendMessage(GameObject theGameObject, string theMessage, params object[] theArguments)
		{
			if (ReferenceEquals(theGameObject, null) || !theGameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component aComponent in theGameObject.itsComponents.ToArray())
			{
				// Only components whose OnEnable ran get the message here. Unity sends trigger and
				// collision messages to disabled MonoBehaviours as well.
				if (aComponent.itsIsEnabledCalled)
				{
					SendMessage(aComponent, theMessage, theArguments);
				}
			}
		}

		private static void Report(Exception theException)
		{
			Exceptions.Add(theException);
			Debug.LogException(theException);
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour theOwner, IEnumerator theRoutine)
		{
			if (theRoutine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			if (ReferenceEquals(theOwner.itsGameObject, null) || !theOwner.itsGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + theOwner.name + "' is inactive!");
				return null;
			}
			EngineCoroutine aCoroutine = new EngineCoroutine();
			aCoroutine.itsOwner = theOwner;
			aCoroutine.itsStack.Push(theRoutine);
			itsCoroutines.Add(aCoroutine);
			Step(aCoroutine);
			return aCoroutine.itsHandle;
		}

		internal static void StopCoroutines(MonoBehaviour theOwner)
		{
			foreach (EngineCoroutine aCoroutine in itsCoroutines)
			{
				if (ReferenceEquals(aCoroutine.itsOwner, theOwner))
				{
					Finish(aCoroutine);
				}
			}
		}

		private static void Finish(EngineCoroutine theCoroutine)
		{
			theCoroutine.itsIsFinished = true;
			theCoroutine.itsHandle.itsIsDone = true;
			theCoroutine.itsStack.Clear();
			itsNeedsCompacting = true;
		}

		// Runs the coroutine until it yields something to wait for; a yielded IEnumerator runs nested, to its end first.
		private static void Step(EngineCoroutine theCoroutine)
		{
			while (!theCoroutine.itsIsFinished)
			{
				if (theCoroutine.itsStack.Count == 0)
				{
					Finish(theCoroutine);
					return;
				}
				IEnumerator aTop = theCoroutine.itsStack.Peek();
				bool aHasMore;
				try
				{
					aHasMore = aTop.MoveNext();
				}
				catch (Exception anException)
				{
					Report(anException);
					Finish(theCoroutine);
					return;
				}
				if (theCoroutine.itsIsFinished)
				{
					return;
				}
				if (!aHasMore)
				{
					theCoroutine.itsStack.Pop();
					continue;
				}
				object aYielded = aTop.Current;
				if (aYielded is IEnumerator aNested)
				{
					theCoroutine.itsStack.Push(aNested);
					continue;
				}
				theCoroutine.itsWaitingFor = aYielded;
				theCoroutine.itsLastStepFrame = Time.frameCount;
				if (aYielded is WaitForSeconds aWait)
				{
					theCoroutine.itsResumeTime = Time.time + aWait.itsSeconds;
				}
				return;
			}
		}

		private static bool IsReady(EngineCoroutine theCoroutine, bool theEndOfFrame)
		{
			object aWaitingFor = theCoroutine.itsWaitingFor;
			if (aWaitingFor is WaitForEndOfFrame)
			{
				return theEndOfFrame;
			}
			if (theEndOfFrame)
			{
				return false;
			}
			if (aWaitingFor is Coroutine aCoroutine)
			{
				return aCoroutine.itsIsDone;
			}
			if (aWaitingFor is AsyncOperation anOperation)
			{
				return anOperation.isDone;
			}
			if (theCoroutine.itsLastStepFrame >= Time.frameCount)
			{
				return false;
			}
			if (aWaitingFor is WaitForSeconds)
			{
				return Time.time >= theCoroutine.itsResumeTime - 0.00001f;
			}
			// Any other yielded value resumes on the next frame after Update, including
			// WaitForFixedUpdate. Unity resumes WaitForFixedUpdate after its physics step.
			return true;
		}

		private static void ResumeCoroutines(bool theEndOfFrame)
		{
			foreach (EngineCoroutine aCoroutine in itsCoroutines.ToArray())
			{
				if (aCoroutine.itsIsFinished)
				{
					continue;
				}
				if (aCoroutine.itsOwner.itsIsDestroyed)
				{
					Finish(aCoroutine);
					continue;
				}
				if (IsReady(aCoroutine, theEndOfFrame))
				{
					Step(aCoroutine);
				}
			}
		}
		#endregion

		#region Destroy
		internal static void QueueDestroy(Object theObject, float theDelay)
		{
			foreach (KeyValuePair<Object, float> anEntry in itsDestroyQueue)
			{
				if (ReferenceEquals(anEntry.Key, theObject))
				{
					return;
				}
			}
			itsDestroyQueue.Add(new KeyValuePair<Object, float>(theObject, Time.time + theDelay));
		}

		private static void ProcessDestroyQueue()
		{
			bool aDidSome = true;
			while (aDidSome)
			{
				aDidSome = false;
				foreach (KeyValuePair<Object, float> anEntry in itsDestroyQueue.ToArray())
				{
					if (anEntry.Value > Time.time + 0.00001f)
					{
						continue;
					}
					itsDestroyQueue.Remove(anEntry);
					aDidSome = true;
					if (!anEntry.Key.itsIsDestroyed)
					{
						DestroyNow(anEntry.Key);
					}
				}
			}
		}

		internal static void DestroyNow(Object theObject)
		{
			if (theObject is GameObject aGameObject)
			{
				DestroyGameObject(aGameObject);
			}
			else if (theObject is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (theObject is Component aComponent)
			{
				DestroyComponent(aComponent);
			}
			else
			{
				theObject.itsIsDestroyed = true;
			}
		}

		private static void DestroyComponent(Component theComponent)
		{
			if (theComponent.itsIsEnabledCalled)
			{
				theComponent.itsIsEnabledCalled = false;
				SendMessage(theComponent, "OnDisable");
			}
			if (theComponent.itsIsAwoken)
			{
				SendMessage(theComponent, "OnDestroy");
			}
			theComponent.itsIsDestroyed = true;
			if (theComponent is MonoBehaviour aBehaviour)
			{
				StopCoroutines(aBehaviour);
			}
			if (!ReferenceEquals(theComponent.itsGameObject, null))
			{
				theComponent.itsGameObject.itsComponents.Remove(theComponent);
			}
			itsNeedsCompacting = true;
		}

		private static void DestroyGameObject(GameObject theGameObject)
		{
			List<GameObject> aHierarchy = new List<GameObject>();
			CollectHierarchy(theGameObject, aHierarchy);
			foreach (GameObject aGameObject in aHierarchy)
			{
				foreach (Component aComponent in aGameObject.itsComponents.ToArray())
				{
					if (aComponent.itsIsEnabledCalled)
					{
						aComponent.itsIsEnabledCalled = false;
						SendMessage(aComponent, "OnDisable");
					}
				}
			}
			foreach (GameObject aGameObject in aHierarchy)
			{
				foreach (Component aComponent in aGameObject.itsComponents.ToArray())
				{
					if (aComponent.itsIsAwoken)
					{
						SendMessage(aComponent, "OnDestroy");
					}
				}
			}
			foreach (GameObject aGameObject in aHierarchy)
			{
				foreach (Component aComponent in aGameObject.itsComponents)
				{
					aComponent.itsIsDestroyed = true;
					if (aComponent is MonoBehaviour aBehaviour)
					{
						StopCoroutines(aBehaviour);
					}
				}
				aGameObject.itsIsDestroyed = true;
			}
			theGameObject.itsTransform.SetParentInternal(null);
			itsNeedsCompacting = true;
		}

		private static void CollectHierarchy(GameObject theGameObject, List<GameObject> theResult)
		{
			theResult.Add(theGameObject);
			foreach (Transform aChild in theGameObject.itsTransform.itsChildren)
			{
				CollectHierarchy(aChild.itsGameObject, theResult);
			}
		}

		private static void Compact()
		{
			if (!itsNeedsCompacting)
			{
				return;
			}
			itsNeedsCompacting = false;
			itsGameObjects.RemoveAll(theGameObject => theGameObject.itsIsDestroyed);
			itsComponents.RemoveAll(theComponent => theComponent.itsIsDestroyed);
			itsCoroutines.RemoveAll(theCoroutine => theCoroutine.itsIsFinished);
		}
		#endregion

		#region Instantiate
		internal static Object Instantiate(Object theOriginal, Transform theParent, bool theWorldPositionStays, bool theSetPose, Vector3 thePosition, Quaternion theRotation)
		{
			if (ReferenceEquals(theOriginal, null) || theOriginal.itsIsDestroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject aSource = theOriginal as GameObject;
			if (ReferenceEquals(aSource, null) && theOriginal is Component aSourceComponent)
			{
				aSource = aSourceComponent.itsGameObject;
			}
			if (ReferenceEquals(aSource, null))
			{
				Object anAsset = theOriginal.CloneAsset();
				anAsset.itsName = theOriginal.itsName + "(Clone)";
				return anAsset;
			}
			Dictionary<object, object> aMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> aPairs = new List<KeyValuePair<Component, Component>>();
			GameObject aClone;
			itsSuspendDepth++;
			try
			{
				aClone = CloneGameObject(aSource, aMap, aPairs);
				foreach (KeyValuePair<Component, Component> aPair in aPairs)
				{
					CopyFields(aPair.Key, aPair.Value, aMap);
				}
				aClone.itsName = aSource.itsName + "(Clone)";
				Transform aTransform = aClone.itsTransform;
				if (!ReferenceEquals(theParent, null))
				{
					aTransform.SetParentInternal(theParent);
					if (theWorldPositionStays)
					{
						aTransform.rotation = aSource.itsTransform.rotation;
						aTransform.position = aSource.itsTransform.position;
					}
				}
				else
				{
					aTransform.rotation = aSource.itsTransform.rotation;
					aTransform.position = aSource.itsTransform.position;
				}
				if (theSetPose)
				{
					aTransform.rotation = theRotation;
					aTransform.position = thePosition;
				}
			}
			finally
			{
				itsSuspendDepth--;
			}
			RefreshActivation(aClone);
			return (Object)aMap[theOriginal];
		}

		private static GameObject CloneGameObject(GameObject theSource, Dictionary<object, object> theMap, List<KeyValuePair<Component, Component>> thePairs)
		{
			GameObject aClone = new GameObject(theSource.itsName);
			aClone.itsActiveSelf = theSource.itsActiveSelf;
			aClone.tag = theSource.tag;
			aClone.layer = theSource.layer;
			aClone.hideFlags = theSource.hideFlags;
			theMap[theSource] = aClone;
			if (theSource.itsTransform is RectTransform)
			{
				ReplaceWithRectTransform(aClone);
			}
			aClone.itsTransform.CopyLocalValues(theSource.itsTransform);
			theMap[theSource.itsTransform] = aClone.itsTransform;
			foreach (Component aComponent in theSource.itsComponents)
			{
				if (aComponent is Transform)
				{
					continue;
				}
				Component aCopy = (Component)Activator.CreateInstance(aComponent.GetType(), true);
				AttachComponent(aClone, aCopy);
				if (aComponent is Behaviour aBehaviour)
				{
					((Behaviour)aCopy).itsEnabled = aBehaviour.itsEnabled;
				}
				theMap[aComponent] = aCopy;
				thePairs.Add(new KeyValuePair<Component, Component>(aComponent, aCopy));
			}
			foreach (Transform aChild in theSource.itsTransform.itsChildren)
			{
				GameObject aChildClone = CloneGameObject(aChild.itsGameObject, theMap, thePairs);
				aChildClone.itsTransform.SetParentInternal(aClone.itsTransform);
			}
			return aClone;
		}

		private static bool IsEngineBase(Type theType)
		{
			return theType == typeof(Object) || theType == typeof(Component) || theType == typeof(Behaviour) || theType == typeof(MonoBehaviour)
				|| theType == typeof(Transform) || theType == typeof(RectTransform);
		}

		// Copies the instance fields declared below the engine's base classes; references into the copied hierarchy are remapped.
		private static void CopyFields(object theSource, object theTarget, Dictionary<object, object> theMap)
		{
			// Private and non-serialized fields are copied too. Unity's Instantiate copies only
			// serialized fields and leaves the others at the values that the constructor and field
			// initializers give.
			for (Type aType = theSource.GetType(); aType != null && !IsEngineBase(aType) && aType != typeof(object); aType = aType.BaseType)
			{
				foreach (FieldInfo aField in aType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object aCopy;
					if (TryCopyValue(aField.GetValue(theSource), theMap, out aCopy))
					{
						aField.SetValue(theTarget, aCopy);
					}
				}
			}
		}

		// A field's value for the copy: objects of the hierarchy remapped, arrays and lists as new ones, serializable plain classes
		// copied; delegates, dictionaries and other collections keep the copy's own (fresh) value.
		private static bool TryCopyValue(object theValue, Dictionary<object, object> theMap, out object theCopy)
		{
			theCopy = theValue;
			if (theValue == null || theValue is string || theValue is Type)
			{
				return true;
			}
			Type aType = theValue.GetType();
			if (aType.IsValueType)
			{
				return true;
			}
			if (theValue is Delegate)
			{
				return false;
			}
			object aMapped;
			if (theMap.TryGetValue(theValue, out aMapped))
			{
				theCopy = aMapped;
				return true;
			}
			if (theValue is Object)
			{
				return true;
			}
			if (theValue is Array anArray)
			{
				Array aNewArray = (Array)anArray.Clone();
				for (int i = 0; i < aNewArray.Length; i++)
				{
					object anItem;
					if (TryCopyValue(anArray.GetValue(i), theMap, out anItem))
					{
						aNewArray.SetValue(anItem, i);
					}
				}
				theCopy = aNewArray;
				return true;
			}
			if (aType.IsGenericType && aType.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList aNewList = (IList)Activator.CreateInstance(aType);
				foreach (object anItem in (IList)theValue)
				{
					object anItemCopy;
					aNewList.Add(TryCopyValue(anItem, theMap, out anItemCopy) ? anItemCopy : anItem);
				}
				theCopy = aNewList;
				return true;
			}
			if (theValue is IEnumerable)
			{
				return false;
			}
			if (aType.IsSerializable && !(aType.Namespace ?? "").StartsWith("System") && aType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object aNew = Activator.CreateInstance(aType, true);
				theMap[theValue] = aNew;
				CopyFields(theValue, aNew, theMap);
				theCopy = aNew;
				return true;
			}
			return true;
		}
		#endregion
	}
}
