/*
 * PlayMaker action that routes a Sensor component's notifications to FSM events. On entry it fills
 * mEvents by Events index. If the target has a trigger collider but no Sensor yet, it attaches
 * one. It then registers with the Sensor and unregisters on state exit.
 */
namespace PmaActions
{
	using System;
	using UnityEngine;
	using HutongGames.PlayMaker;
	
	[ActionCategory("Welvidex")]
	[Tooltip("Receive events from a sensor object in the scene.")]
	public class SensorEvent : RefBase<Sensor>
	{
		[Tooltip("The sensor game object that this action refers to.")]
		public FsmOwnerDefault SensorObject;

		[Tooltip("Event to send when the sensor is activated.")]
		public FsmEvent ActivatedEvent;

		[Tooltip("Event to send when the sensor is deactivated.")]
		public FsmEvent DeactivatedEvent;

		[Tooltip("Event to send when something is detected by the sensor.")]
		public FsmEvent TriggerEnteredEvent;

		[Tooltip("Event to send when sensor stops detecting anything.")]
		public FsmEvent TriggerExitedEvent;

		public enum Events
		{
			Activated,
			Deactivated,

			TriggerEntered,
			TriggerExited
		}
		
		/// <summary>
		/// Static and shared by all instances; set to 4 on first entry.
		/// </summary>
		private static int mEventsCount = 0;
		
		public override void Reset()
		{
			SensorObject = null;

			ActivatedEvent = null;
			DeactivatedEvent = null;

			TriggerEnteredEvent = null;
			TriggerExitedEvent = null;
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
			
			mEvents[(int)Events.Activated] = ActivatedEvent;
			mEvents[(int)Events.Deactivated] = DeactivatedEvent;

			mEvents[(int)Events.TriggerEntered] = TriggerEnteredEvent;
			mEvents[(int)Events.TriggerExited] = TriggerExitedEvent;

			// Ensure the sensor has a Sensor component
			GameObject ownerObject = Fsm.GetOwnerDefaultTarget(SensorObject);

			// Only an object with a trigger collider gets a Sensor added. An object with no
			// collider or a non-trigger one is left alone, so the registration below logs that the
			// component is missing.
			if((ownerObject != null)&&(ownerObject.GetComponent<Sensor>() == null)&&(ownerObject.GetComponent<Collider>() != null)&&(ownerObject.GetComponent<Collider>().isTrigger))
			{
				ownerObject.AddComponent<Sensor>();
			}

			AddToRefComponent(SensorObject);

			Finish();
		}
		
		public override void OnExit()
		{
			base.OnExit();

			// Undoes the registration made in OnEnter.
			RemoveFromRefComponent(SensorObject);
		}
	}
}
