using System.Collections.Generic;
using UnityEngine;

public class LevelCutsceneAction_ActivateObjects : LevelCutsceneAction
{
	[System.Serializable]
	public class ActivateGameObject{
		public GameObject gameObject;
		public bool activationState;
		public float normalizedTime;
	}
	
	public ActivateGameObject[] objectsToTrigger;
	
	// We will work using this list as it is easier to remove objects as they activate.
	List< ActivateGameObject > objectsToTriggerList;
	
	public override void Init( LevelCutsceneStep step )
	{
		base.Init( step );
		
		// Set up the list of objects
		objectsToTriggerList = new List< ActivateGameObject >( objectsToTrigger );
	}

	public override void UpdateAction( float t )
	{
		// HACK: Move this to proper function called exactly when the action begins & ends.
		//     : Maybe queue the events in the update, but don't call them until next frame.
		//
		for( int i = objectsToTriggerList.Count - 1; i >= 0; --i )
		{
			if( t >= objectsToTriggerList[i].normalizedTime )
			{
				objectsToTriggerList[i].gameObject.SetActive( objectsToTriggerList[i].activationState );
				objectsToTriggerList.RemoveAt( i );
			}
		}
	}
}
