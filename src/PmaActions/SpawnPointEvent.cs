/*
 * PlayMaker action that turns SpawnPoint notifications into FSM events. On entry it stores each
 * configured event in mEvents at its Events index and registers with the component. It finishes at
 * once but stays registered until OnExit unregisters it.
 */
namespace PmaActions
{
	using System;
	using UnityEngine;
	using HutongGames.PlayMaker;
	
	[ActionCategory("Welvidex")]
	[Tooltip("Receive events from a spawn point object in the scene.")]
	public class SpawnPointEvent : RefBase<SpawnPoint>
	{
		[CheckForComponent(typeof(SpawnPoint))]
		[Tooltip("The spawn point game object that this action refers to.")]
		public FsmOwnerDefault SpawnPointObject;
		
		[Tooltip("Event to send when the spawn point instantiates the template.")]
		public FsmEvent SpawnedEvent;
		
		[Tooltip("Event to send when the spawn point is reset.")]
		public FsmEvent ResetEvent;
		
		[Tooltip("Event to send when all AI created by the spawn point are dead.")]
		public FsmEvent AIDeadEvent;

		[Tooltip("Event to send when one AI created by the spawn point are dead.")]
		public FsmEvent OneAIKilledEvent;

		/// <summary>
		/// Values 0 to 3 are the indices used with SendEvent, so their order must match the slots
		/// filled below.
		/// </summary>
		public enum Events
		{
			Spawned,
			Reset,
			AIDead,
			OneAIKilled
		}
		
		/// <summary>
		/// Static per class; it becomes 4 on first entry and sizes each instance's array.
		/// </summary>
		private static int mEventsCount = 0;
		
		public override void Reset()
		{
			SpawnPointObject = null;
			
			SpawnedEvent = null;
			ResetEvent = null;
			AIDeadEvent = null;
			OneAIKilledEvent = null;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			// Set up the array of events.
			if (mEventsCount == 0)
			{
				mEventsCount = Enum.GetNames(typeof(Events)).Length;
			}
			
			if (mEvents == null)
			{
				mEvents = new FsmEvent[mEventsCount];
			}
			
			mEvents[(int)Events.Spawned] = SpawnedEvent;
			mEvents[(int)Events.Reset] = ResetEvent;
			mEvents[(int)Events.AIDead] = AIDeadEvent;
			mEvents[(int)Events.OneAIKilled] = OneAIKilledEvent;
			
			AddToRefComponent(SpawnPointObject);
			
			Finish();
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			RemoveFromRefComponent(SpawnPointObject);
		}
	}
}
