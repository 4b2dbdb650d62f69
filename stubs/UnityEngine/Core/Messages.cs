// Stand-in for Unity's script messaging (UnityEngine): finds message methods by name and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The parameterless messages of one script type, found once.</summary>
	internal sealed class MessageTable
	{
		public MethodInfo Awake;
		public MethodInfo OnEnable;
		public MethodInfo OnDisable;
		public MethodInfo OnDestroy;
		public MethodInfo Start;
		public MethodInfo Update;
		public MethodInfo LateUpdate;
		public MethodInfo FixedUpdate;
		public MethodInfo OnGUI;
	}

	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		internal static MessageTable Table(MonoBehaviour behaviour)
		{
			if (behaviour.messages != null)
				return behaviour.messages;
			Type type = behaviour.GetType();
			MessageTable table;
			if (!tables.TryGetValue(type, out table))
			{
				table = new MessageTable
				{
					Awake = Find(type, "Awake"),
					OnEnable = Find(type, "OnEnable"),
					OnDisable = Find(type, "OnDisable"),
					OnDestroy = Find(type, "OnDestroy"),
					Start = Find(type, "Start"),
					Update = Find(type, "Update"),
					LateUpdate = Find(type, "LateUpdate"),
					FixedUpdate = Find(type, "FixedUpdate"),
					OnGUI = Find(type, "OnGUI"),
				};
				tables[type] = table;
			}
			behaviour.messages = table;
			return table;
		}

		static bool IsEngineBase(Type type)
		{
			return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component)
				|| type == typeof(ScriptableObject) || type == typeof(Object) || type == typeof(object);
		}

		/// <summary>Instance methods of that name taking 0 or 1 argument, declared on the type or any
		/// class above it (any visibility), most derived first.</summary>
		internal static MethodInfo[] Candidates(Type type, string name)
		{
			MethodInfo[] found;
			if (methods.TryGetValue((type, name), out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1)
						continue;
					if (list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
						continue;
					list.Add(m);
				}
			}
			found = list.ToArray();
			methods[(type, name)] = found;
			return found;
		}

		/// <summary>The parameterless method of that name, or null.</summary>
		internal static MethodInfo Find(Type type, string name)
		{
			foreach (MethodInfo m in Candidates(type, name))
				if (m.GetParameters().Length == 0)
					return m;
			return null;
		}

		/// <summary>The method that a message with that argument reaches: one taking the argument, else one taking none.</summary>
		internal static MethodInfo Find(Type type, string name, object value, bool hasValue, out bool passValue)
		{
			passValue = false;
			if (hasValue)
			{
				foreach (MethodInfo m in Candidates(type, name))
				{
					ParameterInfo[] parameters = m.GetParameters();
					if (parameters.Length != 1)
						continue;
					Type p = parameters[0].ParameterType;
					if (value == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(value))
					{
						passValue = true;
						return m;
					}
				}
			}
			return Find(type, name);
		}

		/// <summary>Calls the method; an exception it throws is logged and swallowed, as Unity does.</summary>
		internal static object Invoke(object target, MethodInfo method, object[] arguments)
		{
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, arguments);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) when (e is ArgumentException || e is TargetParameterCountException)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Sends a message with one argument to one script (OnLevelWasLoaded, OnApplicationPause...).</summary>
		internal static bool Send(MonoBehaviour behaviour, string name, object value, bool hasValue)
		{
			bool passValue;
			MethodInfo method = Find(behaviour.GetType(), name, value, hasValue, out passValue);
			if (method == null)
				return false;
			Invoke(behaviour, method, passValue ? new object[] { value } : null);
			return true;
		}

		/// <summary>SendMessage / BroadcastMessage: every script of the object (and of its active children
		/// for a broadcast), enabled or not; nothing reaches an inactive object.</summary>
		internal static void SendMessage(GameObject target, string name, object value, bool hasValue, SendMessageOptions options, bool broadcast)
		{
			bool received = Deliver(target, name, value, hasValue, broadcast);
			if (!received && options == SendMessageOptions.RequireReceiver && target.activeInHierarchy)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static bool Deliver(GameObject target, string name, object value, bool hasValue, bool broadcast)
		{
			if (target.destroyed || !target.activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in target.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null && !behaviour.destroyed && Send(behaviour, name, value, hasValue))
					received = true;
			}
			if (broadcast)
				foreach (Transform child in target.transform.children.ToArray())
					if (Deliver(child.gameObject, name, value, hasValue, true))
						received = true;
			return received;
		}

		/// <summary>Sends a message to every script of every active object (OnLevelWasLoaded, OnApplicationQuit...).</summary>
		internal static void SendToAll(string name, object value, bool hasValue)
		{
			foreach (MonoBehaviour behaviour in Scene.behaviours.ToArray())
				if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
					Send(behaviour, name, value, hasValue);
		}
	}
}
