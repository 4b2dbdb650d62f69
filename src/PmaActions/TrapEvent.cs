/*
 * A PlayMaker action that passes a trap's events to its state machine. On entering the state it
 * stores the chosen events in mEvents at the slots given by the Events order, registers with the
 * trap component through the base class, and finishes at once. It stays registered until the state
 * exits.
 */
namespace PmaActions
{
	using System;
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Receive events from a trap object in the scene.")]
	public class TrapEvent : RefBase<Trap>
	{
		[Tooltip("The trap game object that this action refers to.")]
		[CheckForComponent(typeof(Trap))]
		public FsmOwnerDefault TrapObject;

		[Tooltip("Event to send when the player starts working on the trap.")]
		public FsmEvent TrapStartedEvent;

		[Tooltip("Event to send when the trap is defused.")]
		public FsmEvent TrapDefusedEvent;

		[Tooltip("Event to send when the trap goes off.")]
		public FsmEvent TrapTriggeredEvent;

		[Tooltip("Event to send when the player leaves the trap armed.")]
		public FsmEvent TrapCanceledEvent;

		/// <summary>
		/// The order fixes each event's slot in mEvents.
		/// </summary>
		public enum Events
		{
			TrapStarted,
			TrapDefused,
			TrapTriggered,
			TrapCanceled
		}

		/// <summary>
		/// The number of Events members, counted on the first entry and shared by every TrapEvent
		/// action; four here.
		/// </summary>
		private static int mEventsCount = 0;

		public override void Reset()
		{
			TrapObject = null;
			TrapStartedEvent = null;
			TrapDefusedEvent = null;
			TrapTriggeredEvent = null;
			TrapCanceledEvent = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			if (mEventsCount == 0)
			{
				mEventsCount = Enum.GetNames(typeof(Events)).Length;
			}

			// Each action creates its array once and refills it on every entry, so changed event
			// fields apply from the next entry.
			if (mEvents == null)
			{
				mEvents = new FsmEvent[mEventsCount];
			}

			mEvents[(int)Events.TrapStarted] = TrapStartedEvent;
			mEvents[(int)Events.TrapDefused] = TrapDefusedEvent;
			mEvents[(int)Events.TrapTriggered] = TrapTriggeredEvent;
			mEvents[(int)Events.TrapCanceled] = TrapCanceledEvent;

			AddToRefComponent(TrapObject);

			Finish();
		}

		public override void OnExit()
		{
			base.OnExit();

			RemoveFromRefComponent(TrapObject);
		}
	}
}
