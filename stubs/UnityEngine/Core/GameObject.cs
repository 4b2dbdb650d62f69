// Stand-in for Unity's GameObject (UnityEngine): components, active state, tags and layers, Find, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		Transform transformComponent;
		bool activeSelfFlag = true;
		string tagValue = "Untagged";
		/// <summary>A prefab or other loaded asset: never receives messages and is never found.</summary>
		internal bool isAsset;
		internal bool dontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			transformComponent = new Transform();
			Attach(transformComponent);
			if (!asset)
				Scene.gameObjects.Add(this);
		}

		/// <summary>Makes a GameObject that is an asset (a prefab or a part of one): it takes no part in the
		/// scene (no messages, not found by Find or FindObjectsOfType) until it is instantiated.</summary>
		internal static GameObject CreateAsset(string name)
		{
			return new GameObject(name, true);
		}

		internal void Attach(Component component)
		{
			component.owner = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (!isAsset && (object)behaviour != null)
				Scene.behaviours.Add(behaviour);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return tagValue; }
			// Any string is accepted in this stub, unlike Unity, which rejects a tag that is not
			// defined in the tag manager with an error.
			set { tagValue = value; }
		}

		/// <summary>
		/// Any value is stored in this stub, unlike Unity, which logs an error for a layer outside
		/// 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public bool CompareTag(string tag)
		{
			return tagValue == tag;
		}

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfFlag)
					return false;
				Transform parent = transformComponent.parentTransform;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag)
				return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			bool now = activeInHierarchy;
			if (was == now || destroyed)
				return;
			if (now)
				Scene.Activate(this);
			else
				Scene.Deactivate(this);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (object attribute in componentType.GetCustomAttributes(true))
			{
				if (attribute.GetType().Name != "RequireComponent")
					continue;
				foreach (Type required in RequiredTypes(attribute))
					if (GetComponent(required) == null)
						AddComponent(required);
			}
			// An abstract type makes Activator.CreateInstance throw here, unlike Unity, which logs
			// an error and returns null.
			Component component = (Component)Activator.CreateInstance(componentType, true);
			Cloner.FillSerializedDefaults(component);
			Attach(component);
			if (!isAsset && activeInHierarchy)
				Scene.ActivateComponent(component);
			return component;
		}

		static IEnumerable<Type> RequiredTypes(object attribute)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (FieldInfo field in attribute.GetType().GetFields(flags))
				if (field.FieldType == typeof(Type) && field.GetValue(attribute) != null)
					yield return (Type)field.GetValue(attribute);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			Collect(type, false, false, found);
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Cast<T>(GetComponents(typeof(T)));
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in transformComponent.children)
			{
				c = child.gameObject.GetComponentInChildren(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(type, true, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		void Collect(Type type, bool children, bool includeInactive, List<Component> found)
		{
			if (children && !includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					found.Add(c);
			if (!children)
				return;
			foreach (Transform child in transformComponent.children)
				child.gameObject.Collect(type, true, includeInactive, found);
		}

		static T[] Cast<T>(Component[] components)
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++)
				result[i] = (T)(object)components[i];
			return result;
		}

		public void SendMessage(string methodName)
		{
			Messages.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, false);
		}

		public void SendMessage(string methodName, object value)
		{
			Messages.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, false);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Messages.SendMessage(this, methodName, null, false, options, false);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.SendMessage(this, methodName, value, true, options, false);
		}

		public void BroadcastMessage(string methodName)
		{
			Messages.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, true);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			Messages.SendMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, true);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			Messages.SendMessage(this, methodName, null, false, options, true);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Messages.SendMessage(this, methodName, parameter, true, options, true);
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which samples the clip at that time and applies
		/// the result to the object.
		/// </summary>
		public void SampleAnimation(AnimationClip clip, float time)
		{
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			bool fromRoot = name.StartsWith("/");
			foreach (GameObject go in Scene.gameObjects)
			{
				if (go.destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1])
					continue;
				if (MatchesPath(go, path, fromRoot))
					return go;
			}
			return null;
		}

		static bool MatchesPath(GameObject go, string[] path, bool fromRoot)
		{
			int first = fromRoot ? 1 : 0;
			Transform t = go.transform;
			for (int i = path.Length - 1; i >= first; i--)
			{
				if ((object)t == null || t.gameObject.name != path[i])
					return false;
				t = t.parentTransform;
			}
			return !fromRoot || (object)t == null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined in the tag manager gives null in this stub, unlike Unity,
			// which throws.
			foreach (GameObject go in Scene.gameObjects)
				if (!go.destroyed && go.tagValue == tag && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Scene.gameObjects)
				if (!go.destroyed && go.tagValue == tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}

		internal override void DestroySelf()
		{
			Scene.DestroyGameObject(this);
		}
	}
}
