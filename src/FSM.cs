global using FSMState = FSM.FSMState;

using System.Collections.Generic;
using System.Text;

/// <summary>
/// The game's finite state machine, a stack of states. The bottom entry is the base state:
/// Activate replaces the whole stack with one state. Push lays a state over the current one, which
/// stays active underneath and is told through Uncovered when the pushed state leaves. Only the
/// top state is updated. Every state is registered once and looked up by type with State&lt;T&gt;().
/// </summary>
public class FSM
{
	/// <summary>
	/// One entry of the state stack.
	/// </summary>
	protected class Layer
	{
		public FSMState CurrentState;
	}

	private const int InitialStackSize = 4;

	private List<FSMState> mStates = new List<FSMState>();

	/// <summary>
	/// The state stack; entries 0 to mStackPointer (inclusive) are in use.
	/// </summary>
	protected Layer[] mStack;

	/// <summary>
	/// Index of the top entry, -1 when the stack is empty.
	/// </summary>
	protected int mStackPointer = -1;

	private FSMState mPreviousBaseState;

	public FSM()
	{
		mStack = new Layer[InitialStackSize];
		for (int i = 0; i < mStack.Length; i++)
		{
			mStack[i] = new Layer();
		}
	}

	/// <summary>
	/// The top state, the one being updated. Null when no state is active.
	/// </summary>
	public FSMState CurrentState
	{
		get { return mStackPointer >= 0 ? mStack[mStackPointer].CurrentState : null; }
	}

	/// <summary>
	/// The bottom state, the one last activated. Null when no state is active.
	/// </summary>
	public FSMState BaseState
	{
		get { return mStackPointer >= 0 ? mStack[0].CurrentState : null; }
	}

	/// <summary>
	/// The base state before the current one (the last one that left the base).
	/// </summary>
	public FSMState PreviousBaseState
	{
		get { return mPreviousBaseState; }
	}

	/// <summary>
	/// Adds a state. A state of the same class registered before is kept, and that one is
	/// returned.
	/// </summary>
	public virtual FSMState RegisterState(FSMState state)
	{
		foreach (FSMState registered in mStates)
		{
			if (registered.GetType() == state.GetType())
			{
				return registered;
			}
		}
		mStates.Add(state);
		return state;
	}

	/// <summary>
	/// The registered state of class T, or else the first one derived from T. Null if none.
	/// </summary>
	public T State<T>() where T : FSMState
	{
		foreach (FSMState state in mStates)
		{
			if (state.GetType() == typeof(T))
			{
				return (T)state;
			}
		}
		foreach (FSMState state in mStates)
		{
			T match = state as T;
			if (match != null)
			{
				return match;
			}
		}
		return null;
	}

	/// <summary>
	/// Goes through the states from highest to lowest priority. The first one that wants to be
	/// active is activated, unless it already is.
	/// </summary>
	public void PriorityActivate(List<FSMState> states)
	{
		foreach (FSMState state in states)
		{
			if (state.ShouldActivate())
			{
				if (!state.IsActive())
				{
					state.Activate();
				}
				return;
			}
		}
	}

	public virtual void Update()
	{
		FSMState state = CurrentState;
		// A state that completed while it entered leaves here, after the state that pushed it went on.
		if (state != null && state.IsComplete())
		{
			state.Deactivate();
			state = CurrentState;
		}
		if (state != null)
		{
			state.Update();
		}
	}

	public void LateUpdate()
	{
		FSMState state = CurrentState;
		if (state != null)
		{
			state.LateUpdate();
		}
	}

	/// <summary>
	/// Lets every registered state release what it holds, then forgets the states and the stack.
	/// </summary>
	public virtual void OnDestroy()
	{
		foreach (FSMState state in mStates)
		{
			state.OnDestroy();
		}
		mStates.Clear();
		for (int i = 0; i <= mStackPointer; i++)
		{
			mStack[i].CurrentState = null;
		}
		mStackPointer = -1;
		mPreviousBaseState = null;
	}

	/// <summary>
	/// One line per stack entry, top first.
	/// </summary>
	public string GetDebugDisplayString()
	{
		StringBuilder text = new StringBuilder();
		for (int i = mStackPointer; i >= 0; i--)
		{
			text.Append(mStack[i].CurrentState.GetDebugDisplayString());
			text.Append("\n");
		}
		return text.ToString();
	}

	private int IndexOf(FSMState state)
	{
		for (int i = mStackPointer; i >= 0; i--)
		{
			if (mStack[i].CurrentState == state)
			{
				return i;
			}
		}
		return -1;
	}

	private void PushEntry(FSMState state)
	{
		if (mStackPointer + 1 == mStack.Length)
		{
			Layer[] stack = new Layer[mStack.Length * 2];
			mStack.CopyTo(stack, 0);
			for (int i = mStack.Length; i < stack.Length; i++)
			{
				stack[i] = new Layer();
			}
			mStack = stack;
		}
		mStackPointer++;
		mStack[mStackPointer].CurrentState = state;
	}

	/// <summary>
	/// Takes the top entry off the stack and returns its state.
	/// </summary>
	private FSMState PopEntry()
	{
		FSMState state = mStack[mStackPointer].CurrentState;
		mStack[mStackPointer].CurrentState = null;
		mStackPointer--;
		if (mStackPointer < 0)
		{
			mPreviousBaseState = state;
		}
		return state;
	}

	/// <summary>
	/// Base class of every state. A state belongs to one FSM. It is entered when activated or
	/// pushed, and exited when it leaves the stack: replaced by an Activate, deactivated, or
	/// completed with SetComplete().
	/// </summary>
	public class FSMState
	{
		/// <summary>
		/// How far the state has got. Activate and Push start it Active; an Interruptible state
		/// may be replaced at any time; a Done state has left the stack.
		/// </summary>
		public enum Completion
		{
			Active,
			Interruptible,
			Done,
		}

		protected FSM mFSM;
		protected Completion mCompletionState = Completion.Done;
		bool mEntering;

		public FSMState(FSM fsm)
		{
			mFSM = fsm;
		}

		/// <summary>
		/// True while the state is on its FSM's stack, as base or pushed.
		/// </summary>
		public virtual bool IsActive()
		{
			return mFSM.IndexOf(this) >= 0;
		}

		/// <summary>
		/// Asked by FSM.PriorityActivate whether this state wants to be active now.
		/// </summary>
		public virtual bool ShouldActivate()
		{
			return false;
		}

		/// <summary>
		/// Makes this the only state on the stack. Every state on the stack exits, this one
		/// included if it was active, and this one enters again.
		/// </summary>
		public void Activate()
		{
			FSMState previous = mFSM.CurrentState;
			if (previous == null)
			{
				previous = mFSM.mPreviousBaseState;
			}
			while (mFSM.mStackPointer >= 0)
			{
				FSMState leaving = mFSM.mStack[mFSM.mStackPointer].CurrentState;
				mFSM.PopEntry();
				leaving.mCompletionState = Completion.Done;
				leaving.Exit(this);
			}
			mFSM.PushEntry(this);
			mCompletionState = Completion.Active;
			mEntering = true;
			Enter(previous);
			mEntering = false;
		}

		/// <summary>
		/// Lays this state over the current one. If it is already on the stack, the states above
		/// it are removed and it enters again where it is.
		/// </summary>
		public void Push()
		{
			int index = mFSM.IndexOf(this);
			if (index >= 0)
			{
				while (mFSM.mStackPointer > index)
				{
					FSMState leaving = mFSM.mStack[mFSM.mStackPointer].CurrentState;
					mFSM.PopEntry();
					leaving.mCompletionState = Completion.Done;
					leaving.Exit(this);
				}
				mCompletionState = Completion.Active;
				Exit(this);
				mEntering = true;
				Enter(this);
				mEntering = false;
				return;
			}

			FSMState previous = mFSM.CurrentState;
			mFSM.PushEntry(this);
			mCompletionState = Completion.Active;
			mEntering = true;
			Enter(previous);
			mEntering = false;
		}

		/// <summary>
		/// Takes this state off the stack with the states above it. The state below it, if any,
		/// becomes the top and is told through Uncovered.
		/// </summary>
		public void Deactivate()
		{
			int index = mFSM.IndexOf(this);
			if (index < 0)
			{
				return;
			}
			FSMState next = index > 0 ? mFSM.mStack[index - 1].CurrentState : null;
			while (mFSM.mStackPointer > index)
			{
				FSMState leaving = mFSM.mStack[mFSM.mStackPointer].CurrentState;
				mFSM.PopEntry();
				leaving.mCompletionState = Completion.Done;
				leaving.Exit(next);
			}
			mFSM.PopEntry();
			mCompletionState = Completion.Done;
			Exit(next);
			if (next != null)
			{
				next.Uncovered(this);
			}
		}

		/// <summary>
		/// Marks the state Done, which takes it off the stack.
		/// </summary>
		public void SetComplete()
		{
			SetComplete(Completion.Done);
		}

		/// <summary>
		/// Sets how far the state has got. Done takes it off the stack (at the FSM's next Update when
		/// it completes while it enters).
		/// </summary>
		public void SetComplete(Completion completion)
		{
			mCompletionState = completion;
			if (completion == Completion.Done && !mEntering)
			{
				Deactivate();
			}
		}

		/// <summary>
		/// Lets other states replace this one from now on.
		/// </summary>
		public void SetInterruptible()
		{
			SetComplete(Completion.Interruptible);
		}

		public bool IsComplete()
		{
			return mCompletionState == Completion.Done;
		}

		/// <summary>
		/// True once the state is Interruptible or Done.
		/// </summary>
		public bool IsInterruptible()
		{
			return mCompletionState != Completion.Active;
		}

		/// <summary>
		/// The registered state of class T in this state's FSM.
		/// </summary>
		protected T State<T>() where T : FSMState
		{
			return mFSM.State<T>();
		}

		/// <summary>
		/// Called when the state goes on the stack. previousState is the state that was on top
		/// (or the last base state if the stack was empty).
		/// </summary>
		protected virtual void Enter(FSMState previousState)
		{
		}

		/// <summary>
		/// Called when the state leaves the stack. newState is the state replacing it, or the
		/// one that becomes the top; null if the stack is left empty.
		/// </summary>
		protected virtual void Exit(FSMState newState)
		{
		}

		/// <summary>
		/// Called when the pushed state above this one leaves the stack.
		/// </summary>
		protected virtual void Uncovered(FSMState poppedState)
		{
		}

		/// <summary>
		/// Called once a frame while this is the top state.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Called once a frame, after Update, while this is the top state.
		/// </summary>
		public virtual void LateUpdate()
		{
		}

		/// <summary>
		/// Called when the FSM is destroyed.
		/// </summary>
		public virtual void OnDestroy()
		{
		}

		public virtual string GetDebugDisplayString()
		{
			return string.Format("{0} ({1})", GetType().Name, mCompletionState);
		}
	}
}
