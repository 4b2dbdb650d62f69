/*
 * PlayMaker action that runs one command on a SpawnPoint component on state entry, then finishes.
 * The command can toggle IsActive, spawn, run DespawnRespawnAI or reset its spawns.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;
	
	[ActionCategory("Welvidex")]
	[Tooltip("Tell a spawn point object in the scene to execute an action.")]
	public class SpawnPointAction : RefBase<SpawnPoint>
	{
		[CheckForComponent(typeof(SpawnPoint))]
		[Tooltip("The spawn point game object that should execute the action.")]
		public FsmOwnerDefault SpawnPointObject;
		
		[Tooltip("What the spawn point should do.")]
		public Actions Action;
		
		public enum Actions
		{
			/// <summary>
			/// Reset default; selecting it only logs an error.
			/// </summary>
			None,
			
			Activate,
			Deactivate,

			Spawn,
			DespawnRespawnAI,
			Reset
		}
		
		public override void Reset()
		{
			SpawnPointObject = null;
			
			Action = Actions.None;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			// Get the SpawnPoint component.
			SpawnPoint component = GetRefComponent(SpawnPointObject);
			
			// Did we find the spawn point?
			if (component != null)
			{
				// Each case maps to one SpawnPoint call; an Actions value without a case does
				// nothing.
				switch (Action)
				{
				case Actions.None:
					Debug.LogError("SpawnPointAction: No action specified.");
					break;
					
				case Actions.Activate:
					component.IsActive = true;
					break;
					
				case Actions.Deactivate:
					component.IsActive = false;
					break;
					
				case Actions.Spawn:
					component.Spawn();
					break;
					
				case Actions.DespawnRespawnAI:
					component.DespawnRespawnAI();
					break;
					
				// The Reset choice maps to ResetSpawns, not to the action's own Reset method.
				case Actions.Reset:
					component.ResetSpawns();
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
