// Stand-in for Unity's ScriptableObject (UnityEngine): data objects made with CreateInstance.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = Construct(type);
			instance.CallMessage("OnEnable");
			return instance;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		/// <summary>Makes an instance and registers it without sending OnEnable (for asset loading:
		/// set the fields, then call CallMessage("OnEnable")).</summary>
		internal static ScriptableObject Construct(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerializedDefaults(instance);
			instance.name = "";
			Scene.scriptableObjects.Add(instance);
			return instance;
		}

		/// <summary>Calls a parameterless message (OnEnable, Awake, OnDisable...) on this object if it declares one.</summary>
		internal void CallMessage(string message)
		{
			Messages.Invoke(this, Messages.Find(GetType(), message), null);
		}

		internal override void DestroySelf()
		{
			CallMessage("OnDisable");
			CallMessage("OnDestroy");
			destroyed = true;
		}
	}
}
