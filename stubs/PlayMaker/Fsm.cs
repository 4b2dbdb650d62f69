// Stand-in for PlayMaker's Fsm (HutongGames.PlayMaker): the state machine a PlayMakerFSM runs (states, transitions, events).
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Holds named states, each with its actions and its transitions (event name to state name).
	/// Entering a state calls OnEnter of its actions in order; leaving it calls their OnExit. An
	/// event moves along the active state's transition for it and is ignored when the state has
	/// none. When every action of the active state has finished, FINISHED is sent once: right after
	/// the state is entered, or on the next frame for an action that finishes later. Events sent
	/// while a state is being entered or left wait until that is done, then run in order.
	/// </summary>
	public class Fsm
	{
		internal const string FinishedEvent = "FINISHED";

		readonly PlayMakerFSM component;
		readonly Dictionary<string, FsmState> states = new Dictionary<string, FsmState>();
		readonly Queue<string> pendingEvents = new Queue<string>();
		FsmState activeState;
		bool processingEvents;
		bool finishedSent;

		internal Fsm(PlayMakerFSM component)
		{
			this.component = component;
		}

		/// <summary>
		/// A copy of this FSM's states for another component (a copy made by Instantiate): each
		/// action is copied field by field and no state is active.
		/// </summary>
		internal Fsm CopyFor(PlayMakerFSM owner)
		{
			Fsm copy = new Fsm(owner);
			foreach (FsmState state in states.Values)
			{
				FsmState stateCopy = new FsmState(state.Name);
				foreach (FsmStateAction action in state.Actions)
				{
					stateCopy.Actions.Add(action.CopyFor(copy));
				}
				foreach (KeyValuePair<string, string> transition in state.Transitions)
				{
					stateCopy.Transitions.Add(transition.Key, transition.Value);
				}
				copy.states[state.Name] = stateCopy;
			}
			return copy;
		}

		internal bool BelongsTo(PlayMakerFSM owner)
		{
			return ReferenceEquals(component, owner);
		}

		internal GameObject Owner
		{
			get { return component.gameObject; }
		}

		internal string ActiveStateName
		{
			get { return activeState != null ? activeState.Name : null; }
		}

		/// <summary>
		/// The object an action targets: null for a null setting, the FSM's own object for
		/// UseOwner, the given object's value for SpecifyGameObject.
		/// </summary>
		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null)
			{
				return null;
			}
			if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
			{
				return Owner;
			}
			return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
		}

		/// <summary>Sends an event to this FSM. A null event does nothing.</summary>
		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent != null)
			{
				Event(fsmEvent.Name);
			}
		}

		internal void Event(string eventName)
		{
			pendingEvents.Enqueue(eventName);
			if (!processingEvents)
			{
				Run(null);
			}
		}

		internal void AddState(string name, FsmStateAction[] actions)
		{
			FsmState state = new FsmState(name);
			foreach (FsmStateAction action in actions)
			{
				action.Fsm = this;
				state.Actions.Add(action);
			}
			states[name] = state;
		}

		internal void AddTransition(string fromState, string eventName, string toState)
		{
			states[fromState].Transitions[eventName] = toState;
		}

		/// <summary>Leaves the active state (if any) and enters the named one.</summary>
		internal void Start(string stateName)
		{
			Stop();
			Run(states[stateName]);
		}

		/// <summary>Leaves the active state without entering another.</summary>
		internal void Stop()
		{
			pendingEvents.Clear();
			Exit();
		}

		/// <summary>Called each frame: sends FINISHED once all actions of the active state are done.</summary>
		internal void Update()
		{
			CheckFinished();
		}

		/// <summary>
		/// Enters a state (if given), then handles the waiting events in order. Events sent from
		/// inside an action wait here, so a state is never left while its actions are entering.
		/// </summary>
		void Run(FsmState enter)
		{
			processingEvents = true;
			try
			{
				if (enter != null)
				{
					Enter(enter);
					CheckFinished();
				}
				while (pendingEvents.Count > 0)
				{
					Fire(pendingEvents.Dequeue());
				}
			}
			finally
			{
				processingEvents = false;
			}
		}

		void Fire(string eventName)
		{
			string target;
			if (activeState == null || !activeState.Transitions.TryGetValue(eventName, out target))
			{
				return;
			}
			Exit();
			Enter(states[target]);
			CheckFinished();
		}

		void Enter(FsmState state)
		{
			activeState = state;
			finishedSent = false;
			foreach (FsmStateAction action in state.Actions)
			{
				action.Finished = false;
			}
			foreach (FsmStateAction action in state.Actions)
			{
				action.OnEnter();
			}
		}

		void Exit()
		{
			FsmState state = activeState;
			if (state == null)
			{
				return;
			}
			activeState = null;
			foreach (FsmStateAction action in state.Actions)
			{
				action.OnExit();
			}
		}

		void CheckFinished()
		{
			if (activeState == null || finishedSent)
			{
				return;
			}
			foreach (FsmStateAction action in activeState.Actions)
			{
				if (!action.Finished)
				{
					return;
				}
			}
			finishedSent = true;
			Event(FinishedEvent);
		}
	}

	/// <summary>One state: its actions in order and its transitions by event name.</summary>
	internal class FsmState
	{
		public FsmState(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public readonly List<FsmStateAction> Actions = new List<FsmStateAction>();

		public readonly Dictionary<string, string> Transitions = new Dictionary<string, string>();
	}
}
