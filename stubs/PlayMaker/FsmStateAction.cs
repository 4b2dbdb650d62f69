// Stand-in for PlayMaker's FsmStateAction (HutongGames.PlayMaker): the base of the actions a state runs.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// An action of one FSM state. OnEnter runs when its state is entered, OnExit when it is left.
	/// Reset gives the action its default field values; it runs once when the action is made (as
	/// the editor does when an action is added), so values set after construction stay.
	/// </summary>
	public abstract class FsmStateAction
	{
		protected FsmStateAction()
		{
			Reset();
		}

		/// <summary>The FSM this action belongs to (set when its state is added).</summary>
		public Fsm Fsm { get; internal set; }

		/// <summary>The GameObject of the PlayMakerFSM running this action.</summary>
		public GameObject Owner
		{
			get { return Fsm != null ? Fsm.Owner : null; }
		}

		internal bool Finished { get; set; }

		internal FsmStateAction CopyFor(Fsm fsm)
		{
			FsmStateAction copy = (FsmStateAction)MemberwiseClone();
			copy.Fsm = fsm;
			copy.Finished = false;
			return copy;
		}

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnExit()
		{
		}

		/// <summary>Marks the action done; when every action of the state is done, FINISHED is sent.</summary>
		public void Finish()
		{
			Finished = true;
		}
	}
}
