/*
 * PlayMaker action that forwards a Searchable component's notifications to FSM events. On entry it
 * maps each configured event into mEvents by its Events index and registers with the component. It
 * finishes immediately but stays registered until the state exits, when it unregisters. The
 * component triggers a transition by calling SendEvent with an index.
 */
namespace PmaActions
{
	using System;
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Receive events from a searchable object in the scene.")]
	public class SearchableEvent : RefBase<Searchable>
	{
		[Tooltip("The searchable game object that this action refers to.")]
		public FsmOwnerDefault SearchableObject;

		[Tooltip("Event to send when the searchable is activated.")]
		public FsmEvent ActivatedEvent;

		[Tooltip("Event to send when the searchable is deactivated.")]
		public FsmEvent DeactivatedEvent;

		[Tooltip("Event to send when the player starts searching the object.")]
		public FsmEvent SearchStartedEvent;
		
		[Tooltip("Event to send when the player finishes searching the object.")]
		public FsmEvent SearchFinishedEvent;
		
		[Tooltip("Event to send when the player cancels searching the object.")]
		public FsmEvent SearchCanceledEvent;
		
		/// <summary>
		/// This order defines the indices used with SendEvent; reordering changes which event fires
		/// for a given index.
		/// </summary>
		public enum Events
		{
			Activated,
			Deactivated,

			SearchStarted,
			SearchFinished,
			SearchCanceled
		}
		
		/// <summary>
		/// Static, so it is computed once and shared by all instances of this class; it becomes 5
		/// on first entry.
		/// </summary>
		private static int mEventsCount = 0;
		
		public override void Reset()
		{
			SearchableObject = null;

			ActivatedEvent = null;
			DeactivatedEvent = null;

			SearchStartedEvent = null;
			SearchFinishedEvent = null;
			SearchCanceledEvent = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Set up the array of events.
			if (mEventsCount == 0)
			{
				mEventsCount = Enum.GetNames(typeof(Events)).Length;
			}
			
			// The array is reused across re-entries, but its slots are refreshed each time, so
			// edits to the event fields still take effect.
			if (mEvents == null)
			{
				mEvents = new FsmEvent[mEventsCount];
			}
			
			mEvents[(int)Events.Activated] = ActivatedEvent;
			mEvents[(int)Events.Deactivated] = DeactivatedEvent;

			mEvents[(int)Events.SearchStarted] = SearchStartedEvent;
			mEvents[(int)Events.SearchFinished] = SearchFinishedEvent;
			mEvents[(int)Events.SearchCanceled] = SearchCanceledEvent;

			AddToRefComponent(SearchableObject);

			Finish();
		}
		
		public override void OnExit()
		{
			base.OnExit();

			RemoveFromRefComponent(SearchableObject);
		}
	}
}
