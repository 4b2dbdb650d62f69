// Stand-in for Unity's scene bookkeeping (UnityEngine): live objects, activation messages, destruction, level loads.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Scene
	{
		/// <summary>Live scene objects in creation order (destroyed ones are dropped by Compact).</summary>
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
		/// <summary>Above zero while a scene or a clone is being built: Awake/OnEnable wait until it is complete.</summary>
		internal static int deferDepth;

		sealed class PendingDestroy
		{
			public Object target;
			public double time;
		}

		static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

		internal static void QueueDestroy(Object target, float delay)
		{
			pendingDestroys.Add(new PendingDestroy { target = target, time = Time.timeValue + delay });
		}

		/// <summary>End of frame: destroys what Destroy asked for whose delay has passed.</summary>
		internal static void ProcessDestroys()
		{
			foreach (PendingDestroy p in pendingDestroys.ToArray())
			{
				if (p.time > Time.timeValue)
					continue;
				pendingDestroys.Remove(p);
				DestroyNow(p.target);
			}
			Compact();
		}

		internal static void DestroyNow(Object target)
		{
			if (!target.destroyed)
				target.DestroySelf();
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.destroyed)
				return;
			if (!go.isAsset && go.activeInHierarchy)
				DeactivateTree(go);
			SendDestroy(go);
			MarkDestroyed(go);
			go.transform.Reparent(null);
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null && behaviour.awoken && !behaviour.destroyed)
					Messages.Invoke(behaviour, Messages.Table(behaviour).OnDestroy, null);
			}
			foreach (Transform child in go.transform.children.ToArray())
				SendDestroy(child.gameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components)
			{
				c.destroyed = true;
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null)
				{
					Coroutines.StopAll(behaviour);
					Invokes.Cancel(behaviour, null);
				}
			}
			foreach (Transform child in go.transform.children)
				MarkDestroyed(child.gameObject);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
				return;
			}
			MonoBehaviour behaviour = c as MonoBehaviour;
			if ((object)behaviour != null)
			{
				Coroutines.StopAll(behaviour);
				Invokes.Cancel(behaviour, null);
				MessageTable table = Messages.Table(behaviour);
				if (behaviour.enableCalled)
				{
					behaviour.enableCalled = false;
					Messages.Invoke(behaviour, table.OnDisable, null);
				}
				if (behaviour.awoken)
					Messages.Invoke(behaviour, table.OnDestroy, null);
			}
			c.destroyed = true;
			if ((object)c.owner != null)
				c.owner.components.Remove(c);
		}

		/// <summary>The object just became active in the hierarchy: Awake and OnEnable down the tree.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.isAsset || deferDepth > 0)
				return;
			ActivateTree(go);
		}

		static void ActivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
					return;
				ActivateComponent(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeInHierarchy)
					ActivateTree(child.gameObject);
		}

		/// <summary>Awake once, then OnEnable if enabled, for a script on an active object; an engine component wakes.</summary>
		internal static void ActivateComponent(Component c)
		{
			MonoBehaviour behaviour = c as MonoBehaviour;
			if ((object)behaviour == null)
			{
				Behaviour engine = c as Behaviour;
				if ((object)engine != null && !engine.destroyed)
					engine.Wake();
				return;
			}
			if (behaviour.destroyed || deferDepth > 0 || behaviour.owner.isAsset)
				return;
			MessageTable table = Messages.Table(behaviour);
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				Messages.Invoke(behaviour, table.Awake, null);
			}
			if (behaviour.enabled && !behaviour.enableCalled && !behaviour.destroyed && behaviour.owner.activeInHierarchy)
			{
				behaviour.enableCalled = true;
				Messages.Invoke(behaviour, table.OnEnable, null);
			}
		}

		/// <summary>The object just became inactive in the hierarchy: OnDisable down the tree, coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			if (!go.isAsset)
				DeactivateTree(go);
		}

		static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour == null || behaviour.destroyed)
					continue;
				Coroutines.StopAll(behaviour);
				if (behaviour.enableCalled)
				{
					behaviour.enableCalled = false;
					Messages.Invoke(behaviour, Messages.Table(behaviour).OnDisable, null);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					DeactivateTree(child.gameObject);
		}

		internal static void EnabledChanged(MonoBehaviour behaviour)
		{
			if (behaviour.destroyed || (object)behaviour.owner == null || behaviour.owner.isAsset)
				return;
			if (behaviour.enabled)
			{
				if (behaviour.awoken && !behaviour.enableCalled && deferDepth == 0 && behaviour.owner.activeInHierarchy)
				{
					behaviour.enableCalled = true;
					Messages.Invoke(behaviour, Messages.Table(behaviour).OnEnable, null);
				}
			}
			else if (behaviour.enableCalled)
			{
				behaviour.enableCalled = false;
				Messages.Invoke(behaviour, Messages.Table(behaviour).OnDisable, null);
			}
		}

		/// <summary>After a deferred build: Awake and OnEnable for every active script still waiting for them.</summary>
		internal static void ActivatePending()
		{
			if (deferDepth > 0)
				return;
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.components.ToArray())
				{
					if (go.destroyed || !go.activeInHierarchy)
						break;
					ActivateComponent(c);
				}
			}
		}

		/// <summary>Unloads the current level unless additive, builds the named one through Engine.SceneBuilder,
		/// then Awake/OnEnable for its objects and OnLevelWasLoaded(index) to every script.</summary>
		internal static void LoadLevel(string name, int index, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in gameObjects.ToArray())
					if (!go.destroyed && (object)go.transform.parentTransform == null && !go.dontDestroyOnLoad)
						DestroyNow(go);
				Compact();
			}
			deferDepth++;
			try
			{
				if (Engine.SceneBuilder != null)
					Engine.SceneBuilder(name);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				deferDepth--;
			}
			if (!additive)
			{
				Application.loadedLevelIndex = index;
				Application.loadedLevelNameValue = name;
			}
			ActivatePending();
			Messages.SendToAll("OnLevelWasLoaded", index, true);
		}

		/// <summary>Start for every enabled script on an active object that has not started yet.</summary>
		internal static void RunStart()
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (behaviour.started || !Runs(behaviour))
					continue;
				behaviour.started = true;
				object result = Messages.Invoke(behaviour, Messages.Table(behaviour).Start, null);
				System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
				if (routine != null && !behaviour.destroyed)
					Coroutines.Start(behaviour, routine, "Start");
			}
		}

		static bool Runs(MonoBehaviour behaviour)
		{
			return !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.owner.activeInHierarchy;
		}

		/// <summary>Calls one per-frame message (Update, LateUpdate, FixedUpdate, OnGUI) on every started, enabled script of an active object.</summary>
		internal static void Run(Func<MessageTable, MethodInfo> message)
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (!behaviour.started || !Runs(behaviour))
					continue;
				MethodInfo method = message(Messages.Table(behaviour));
				if (method != null)
					Messages.Invoke(behaviour, method, null);
			}
		}

		internal static void Compact()
		{
			gameObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			scriptableObjects.RemoveAll(s => s.destroyed);
		}

		/// <summary>Destroys everything (Engine.Reset).</summary>
		internal static void Clear()
		{
			// Objects made while the others are destroyed (a singleton asked for in an OnDestroy) go too.
			for (int count = 0; count != gameObjects.Count; )
			{
				count = gameObjects.Count;
				foreach (GameObject go in gameObjects.ToArray())
					if (!go.destroyed && (object)go.transform.parentTransform == null)
						DestroyNow(go);
			}
			gameObjects.Clear();
			behaviours.Clear();
			scriptableObjects.Clear();
			pendingDestroys.Clear();
			deferDepth = 0;
		}
	}
}
