/*
 * Counts qualifying colliders inside a trigger volume and reports the first entry, the last exit
 * and any change in activation to registered PlayMaker actions. Each collider is tracked once in a
 * list, so a repeated enter event does not raise the count. Subclasses react through the virtual
 * TriggerEntered, TriggerExited, OnActivated and OnDeactivated methods. TriggerType decides which
 * colliders count.
 */
using UnityEngine;
using System.Collections.Generic;

using HutongGames.PlayMaker;

using PmaActions;

[AddComponentMenu("Welvidex/Object/Sensors/Sensor")]
public class Sensor : MonoBehaviour, IRefObject
{
	/// <summary>
	/// A base class for implementing sensors such as light sensors, security cameras, etc.
	/// Derived classes MUST implement their own active/inactive state management, or edit
	/// the IsActive property to make sensor useful.
	/// </summary>
	public Sensor()
	{
	}
	
	// sensor implementation

    private List<Collider> mTriggeredColliders = new List<Collider>();
	/// <summary>
	/// Always equals the number of entries in mTriggeredColliders. It is protected so subclasses
	/// can read how many qualifying colliders are inside.
	/// </summary>
	protected int mTriggerCount = 0;
    private bool mIsActive = true;
	
	// interface
	
	public bool IsActive
    {
        get
        {
            return mIsActive;
        }
        set
        {
            // Only a real change runs the callbacks and sends an event, so setting the same value
            // twice sends nothing.
            if (value != mIsActive)
            {
                mIsActive = value;
                if (mIsActive == true)
                {
                    OnActivated();
                    SendPmaEvent(SensorEvent.Events.Activated);
                }
                else
                {
                    OnDeactivated();
                    SendPmaEvent(SensorEvent.Events.Deactivated);
                }
            }
        }
    }

	public enum TriggerTypes
	{
		Player,
		AI,
		Character,
		Any
	}
	public TriggerTypes TriggerType;

    public GameObject LastTriggerObject { get; private set; }
	
	void OnTriggerEnter(Collider collider)
	{
		// TriggerEntered runs for every new qualifying collider. The event is sent only on the
		// step from 0 to 1 and only while active. Entries that happen while inactive are still
		// counted.
		if (IsColliderTrigger(collider) == true && mTriggeredColliders.Contains(collider) == false)
		{
			mTriggerCount++;
            mTriggeredColliders.Add(collider);
            LastTriggerObject = collider.gameObject;

			TriggerEntered(collider);

			if (IsActive == true && mTriggerCount == 1)
			{
				SendPmaEvent(SensorEvent.Events.TriggerEntered);
			}
		}
	}
	
	void OnTriggerExit(Collider collider)
	{
        if (IsColliderTrigger(collider) == true && mTriggeredColliders.Contains(collider) == true)
		{
			mTriggerCount--;
            mTriggeredColliders.Remove(collider);

			TriggerExited(collider);

			// Example: with two players inside, the first exit takes the count to 1 and sends
			// nothing. The second exit takes it to 0 and sends TriggerExited.
			if (IsActive == true && mTriggerCount == 0)
			{
				SendPmaEvent(SensorEvent.Events.TriggerExited);
			}
		}
	}


	// override to define functionality

	protected virtual void TriggerEntered(Collider collider)
	{
	}
	protected virtual void TriggerExited(Collider collider)
	{
	}
    protected virtual void OnActivated()
    {
    }
    protected virtual void OnDeactivated()
    {
    }
    protected bool IsColliderTrigger(Collider collider)
    {
        Component trigger = null;
        switch (TriggerType)
        {
            case TriggerTypes.Player: trigger = collider.GetComponent<PlayerController>(); break;
            case TriggerTypes.AI: trigger = collider.GetComponent<AIController>(); break;
            case TriggerTypes.Character: trigger = collider.GetComponent<Character>(); break;
            // Any accepts every collider, because the collider itself is never null here.
            case TriggerTypes.Any: trigger = collider; break;
        }
        return trigger != null;
    }
	
	List<FsmStateAction> mPmaActions = new List<FsmStateAction>();
	
	public void AddPmaAction(FsmStateAction action)
	{
		mPmaActions.Add(action);
	}
	
	public void RemovePmaAction(FsmStateAction action)
	{
		mPmaActions.Remove(action);
	}
	
	public void SendPmaEvent(SensorEvent.Events e)
	{
		// Looping over a copy lets an action add or remove itself from mPmaActions while it
		// handles the event, which a live foreach would not allow.
		FsmStateAction[] pmaActions = mPmaActions.ToArray();
		foreach (var action in pmaActions)
		{
			// Actions that are not RefBase<Sensor> are skipped. The enum value is passed on as an
			// int.
			RefBase<Sensor> refAction = action as RefBase<Sensor>;
			if (refAction != null)
			{
				refAction.SendEvent((int) e);
			}
		}
	}
}
