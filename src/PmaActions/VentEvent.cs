/*
 * A PlayMaker action that passes a vent's opened event to its state machine. On entering the state
 * it puts OpenedEvent in the single slot of mEvents, registers with the vent component through the
 * base class, and finishes at once, staying registered until the state exits.
 */
namespace PmaActions
{
	using System;
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Receive events from a vent object in the scene.")]
	public class VentEvent : RefBase<Vent>
	{
		[Tooltip("The vent game object that this action refers to.")]
		[CheckForComponent(typeof(Vent))]
		public FsmOwnerDefault VentObject;

		[Tooltip("Event to send when the vent has been opened.")]
		public FsmEvent OpenedEvent;

		/// <summary>
		/// The order fixes each event's slot in mEvents.
		/// </summary>
		public enum Events
		{
			Opened
		}

		/// <summary>
		/// Counted once from Events; one here.
		/// </summary>
		private static int mEventsCount = 0;

		public override void Reset()
		{
			VentObject = null;
			OpenedEvent = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			if (mEventsCount == 0)
			{
				mEventsCount = Enum.GetNames(typeof(Events)).Length;
			}

			if (mEvents == null)
			{
				mEvents = new FsmEvent[mEventsCount];
			}

			mEvents[(int)Events.Opened] = OpenedEvent;

			AddToRefComponent(VentObject);

			Finish();
		}

		public override void OnExit()
		{
			base.OnExit();

			RemoveFromRefComponent(VentObject);
		}
	}
}
