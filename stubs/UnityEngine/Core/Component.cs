// Stand-in for Unity's Component (UnityEngine): the link to its GameObject and the lookups that go through it.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Every lookup, message, tag and shortcut property is passed straight to the owning
	/// GameObject; only name and transform check for a missing owner, and the name then falls back
	/// to the component's own.
	/// </summary>
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return (object)owner == null ? null : owner.transform; }
		}

		internal override string GetName()
		{
			return (object)owner == null ? base.GetName() : owner.name;
		}

		internal override void SetName(string value)
		{
			if ((object)owner == null)
				base.SetName(value);
			else
				owner.name = value;
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return owner.CompareTag(tag);
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return owner.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return owner.GetComponents<T>();
		}

		public Component GetComponentInChildren(Type type)
		{
			return owner.GetComponentInChildren(type);
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return owner.GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return owner.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			owner.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			owner.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			owner.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			owner.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			owner.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			owner.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			owner.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			owner.BroadcastMessage(methodName, parameter, options);
		}

		public Renderer renderer
		{
			get { return owner.renderer; }
		}

		public Animation animation
		{
			get { return owner.animation; }
		}

		public AudioSource audio
		{
			get { return owner.audio; }
		}

		public Collider collider
		{
			get { return owner.collider; }
		}

		public Rigidbody rigidbody
		{
			get { return owner.rigidbody; }
		}

		public Camera camera
		{
			get { return owner.camera; }
		}

		public ParticleSystem particleSystem
		{
			get { return owner.particleSystem; }
		}

		internal override void DestroySelf()
		{
			Scene.DestroyComponent(this);
		}
	}
}
