// Stand-in for Unity's coroutine scheduler and Invoke timers (UnityEngine), run by Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Nested,
			Done,
		}

		internal static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly Dictionary<Type, PropertyInfo> isDoneProperties = new Dictionary<Type, PropertyInfo>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static Coroutine Start(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			bool passValue;
			MethodInfo method = Messages.Find(owner.GetType(), methodName, value, hasValue, out passValue);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = Messages.Invoke(owner, method, passValue ? new object[] { value } : null) as IEnumerator;
			return Start(owner, routine, methodName);
		}

		/// <summary>Runs the coroutine to its next yield and decides what it waits for.</summary>
		static void Step(Coroutine c)
		{
			if (c.finished)
				return;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Abandon(c);
				return;
			}
			if (c.finished)
				return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object current = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			c.awaited = null;
			// Any other yielded value without a bool isDone property, a WaitForFixedUpdate among
			// them, resumes on the next frame's pass in this stub, unlike Unity, which resumes a
			// WaitForFixedUpdate after the next physics step.
			if (current is WaitForSeconds)
			{
				c.wait = Wait.Seconds;
				c.resumeTime = Time.timeValue + ((WaitForSeconds)current).seconds;
			}
			else if (current is WaitForEndOfFrame)
				c.wait = Wait.EndOfFrame;
			else if (current is IEnumerator)
			{
				Coroutine nested = Start(c.owner, (IEnumerator)current, null);
				WaitFor(c, nested);
			}
			else if (current is Coroutine)
				WaitFor(c, (Coroutine)current);
			else if (current != null && IsDoneProperty(current.GetType()) != null)
			{
				c.wait = Wait.Done;
				c.awaited = current;
			}
			else
				c.wait = Wait.NextFrame;
		}

		static void WaitFor(Coroutine c, Coroutine nested)
		{
			if (nested == null || nested.finished)
			{
				c.wait = Wait.NextFrame;
				return;
			}
			c.wait = Wait.Nested;
			nested.waiters.Add(c);
		}

		static PropertyInfo IsDoneProperty(Type type)
		{
			PropertyInfo property;
			if (!isDoneProperties.TryGetValue(type, out property))
			{
				property = type.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
				if (property != null && property.PropertyType != typeof(bool))
					property = null;
				isDoneProperties[type] = property;
			}
			return property;
		}

		static bool IsDone(object operation)
		{
			return (bool)IsDoneProperty(operation.GetType()).GetValue(operation);
		}

		/// <summary>Ends a coroutine and resumes at once the coroutines that waited for it.</summary>
		static void Finish(Coroutine c)
		{
			c.finished = true;
			running.Remove(c);
			Coroutine[] waiters = c.waiters.ToArray();
			c.waiters.Clear();
			foreach (Coroutine waiter in waiters)
				if (!waiter.finished && Alive(waiter))
					Step(waiter);
		}

		static bool Alive(Coroutine c)
		{
			return !c.owner.destroyed && c.owner.gameObject.activeInHierarchy;
		}

		/// <summary>The pass after Update: coroutines waiting for a frame, for time or for an operation.</summary>
		internal static void RunFramePass()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.finished || c.yieldFrame >= Time.frameCount)
					continue;
				bool ready = c.wait == Wait.NextFrame
					|| (c.wait == Wait.Seconds && Time.timeValue >= c.resumeTime)
					|| (c.wait == Wait.Done && IsDone(c.awaited));
				if (ready && Alive(c))
					Step(c);
			}
		}

		/// <summary>The pass after OnGUI: coroutines waiting for the end of the frame.</summary>
		internal static void RunEndOfFramePass()
		{
			List<Coroutine> due = running.FindAll(c => c.wait == Wait.EndOfFrame);
			foreach (Coroutine c in due)
				if (!c.finished && c.wait == Wait.EndOfFrame && Alive(c))
					Step(c);
		}

		/// <summary>Ends a coroutine without resuming those that wait for it (stopped, or failed).</summary>
		static void Abandon(Coroutine c)
		{
			c.finished = true;
			c.waiters.Clear();
			running.Remove(c);
		}

		internal static void Stop(Coroutine c)
		{
			if (c != null && !c.finished)
				Abandon(c);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in running.ToArray())
				if ((object)c.owner == owner && c.methodName == methodName)
					Stop(c);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in running.ToArray())
				if ((object)c.owner == owner && c.routine == routine)
					Stop(c);
		}

		/// <summary>Stops every coroutine of the script (StopAllCoroutines, deactivation, destruction).</summary>
		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if ((object)c.owner == owner && !c.finished)
					Abandon(c);
			}
		}

		internal static void Clear()
		{
			running.Clear();
		}
	}

	/// <summary>MonoBehaviour.Invoke timers.</summary>
	internal static class Invokes
	{
		sealed class Pending
		{
			public MonoBehaviour owner;
			public string methodName;
			public double time;
		}

		static readonly List<Pending> pending = new List<Pending>();

		internal static void Add(MonoBehaviour owner, string methodName, float delay)
		{
			pending.Add(new Pending { owner = owner, methodName = methodName, time = Time.timeValue + delay });
		}

		internal static void Cancel(MonoBehaviour owner, string methodName)
		{
			pending.RemoveAll(p => (object)p.owner == owner && (methodName == null || p.methodName == methodName));
		}

		internal static void Run()
		{
			foreach (Pending p in pending.ToArray())
			{
				if (p.time > Time.timeValue || !pending.Contains(p))
					continue;
				pending.Remove(p);
				if (p.owner.destroyed)
					continue;
				MethodInfo method = Messages.Find(p.owner.GetType(), p.methodName);
				if (method == null)
					Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.methodName + " couldn't be called.");
				else
					Messages.Invoke(p.owner, method, null);
			}
		}

		internal static void Clear()
		{
			pending.Clear();
		}
	}
}
