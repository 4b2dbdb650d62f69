// Stand-in for PlayMaker's FSM variables (HutongGames.PlayMaker): NamedVariable and the typed Fsm* values the actions read and write.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Base of the variables an action field can hold. IsNone marks a field that was left as
	/// "None" (no variable chosen), which the actions check before reading or writing Value.
	/// </summary>
	public abstract class NamedVariable
	{
		public bool IsNone { get; set; }
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }

		public static implicit operator FsmFloat(float value)
		{
			return new FsmFloat { Value = value };
		}
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
	}
}
