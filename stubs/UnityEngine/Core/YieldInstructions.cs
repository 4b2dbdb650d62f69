// Stand-in for Unity's yield instructions (UnityEngine): YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool finished;
		internal Coroutines.Wait wait;
		internal int yieldFrame;
		internal double resumeTime;
		internal object awaited;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	/// <summary>A background operation (level load, asset load); yielding it waits until isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal AsyncOperation()
		{
		}

		public bool isDone { get; internal set; }

		public float progress { get; internal set; }
	}
}
