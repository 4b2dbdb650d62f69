// Stand-in for PlayMaker's PlayMakerFSM component (global): runs one Fsm on its GameObject.
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Runs one FSM. In Unity the states are made in PlayMaker's editor; here they are built with
/// AddState/AddTransition/StartState, a plain building API of this stand-in (not PlayMaker's).
/// Start enters StartState (the first state added unless set). Disabling the component leaves the
/// active state (its actions' OnExit run); enabling it again after Start starts over from
/// StartState. Events sent while no state is active are ignored. A copy made by Instantiate gets
/// its own copy of the states and actions (actions copied field by field).
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
	/// <summary>The state entered on Start (stand-in building API).</summary>
	public string StartState;

	Fsm fsm;
	bool started;

	public Fsm Fsm
	{
		get
		{
			OwnFsm();
			return fsm;
		}
	}

	/// <summary>The name of the active state, or null when none is active.</summary>
	public string ActiveStateName
	{
		get { return Fsm.ActiveStateName; }
	}

	/// <summary>Adds (or replaces) a state with its actions in order (stand-in building API).</summary>
	public void AddState(string name, params FsmStateAction[] actions)
	{
		Fsm.AddState(name, actions);
		if (StartState == null)
		{
			StartState = name;
		}
	}

	/// <summary>
	/// On eventName, the state fromState moves to toState (stand-in building API). "FINISHED" is
	/// sent when all actions of the state have finished.
	/// </summary>
	public void AddTransition(string fromState, string eventName, string toState)
	{
		Fsm.AddTransition(fromState, eventName, toState);
	}

	public void SendEvent(string eventName)
	{
		Fsm.Event(eventName);
	}

	/// <summary>
	/// Makes the Fsm on first use. A copy made by Instantiate holds the original's Fsm (and its
	/// started flag): it gets its own copy of the states and starts afresh.
	/// </summary>
	void OwnFsm()
	{
		if (fsm == null)
		{
			fsm = new Fsm(this);
		}
		else if (!fsm.BelongsTo(this))
		{
			fsm = fsm.CopyFor(this);
			started = false;
		}
	}

	void Awake()
	{
		OwnFsm();
	}

	void Start()
	{
		started = true;
		if (StartState != null)
		{
			Fsm.Start(StartState);
		}
	}

	void OnEnable()
	{
		if (started && StartState != null)
		{
			Fsm.Start(StartState);
		}
	}

	void OnDisable()
	{
		Fsm.Stop();
	}

	void Update()
	{
		Fsm.Update();
	}
}
