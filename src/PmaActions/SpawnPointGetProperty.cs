/*
 * PlayMaker action that copies selected SpawnPoint properties into FSM variables on state entry,
 * then finishes immediately. Three independent switches pick a bool, an int and a GameObject
 * property. A None choice is skipped. A chosen property with no variable assigned logs an error
 * through the RefBase setters. For LastSpawnAI it takes the last entry of SpawnedAI.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;
	
	[ActionCategory("Welvidex")]
	[Tooltip("Set a variable with the value of a spawn point's property.")]
	public class SpawnPointGetProperty : RefBase<SpawnPoint>
	{
		[CheckForComponent(typeof(SpawnPoint))]
		[Tooltip("The spawn point game object to get properties from.")]
		public FsmOwnerDefault SpawnPointObject;
		
		[Tooltip("Which boolean property to return.")]
		public SpawnPointBoolProperties BoolProperty;
		
		[UIHint(UIHint.Variable)]
		[Tooltip("The boolean variable to set with the property.")]
		public FsmBool BoolResult;
		
		[Tooltip("Which integer property to return.")]
		public SpawnPointIntProperties IntProperty;

		[UIHint(UIHint.Variable)]
		[Tooltip("The int variable to set with the property.")]
		public FsmInt IntResult;

		[Tooltip("Which game object property to return.")]
		public SpawnPointGameObjectProperties GameObjectProperty;

		[UIHint(UIHint.Variable)]
		[Tooltip("The game object variable to set with the property.")]
		public FsmGameObject GameObjectResult;
		
		/// <summary>
		/// Restores all three property choices to None and clears their result variables.
		/// </summary>
		public override void Reset()
		{
			SpawnPointObject = null;
			
			BoolProperty = SpawnPointBoolProperties.None;
			BoolResult = null;

			IntProperty = SpawnPointIntProperties.None;
			IntResult = null;

			GameObjectProperty = SpawnPointGameObjectProperties.None;
			GameObjectResult = null;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			// Get the SpawnPoint component.
			SpawnPoint component = GetRefComponent(SpawnPointObject);
			
			// Did we find the spawn point function?
			if (component != null)
			{
				// Get the bool property.
				switch (BoolProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
				case SpawnPointBoolProperties.None:
					break;
					
				case SpawnPointBoolProperties.IsActive:
					SetBoolVariable(BoolResult, component.IsActive, "SpawnPointGetProperty");
					break;
				}
				
				// Get the int property.
				switch (IntProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
				case SpawnPointIntProperties.None:
					break;
					
				// SpawnCount is copied as is into IntResult.
				case SpawnPointIntProperties.SpawnCount:
					SetIntVariable(IntResult, component.SpawnCount, "SpawnPointGetProperty");
					break;
				}
				
				// Get the gameObject property.
				switch (GameObjectProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
				case SpawnPointGameObjectProperties.None:
					break;
					
				case SpawnPointGameObjectProperties.SpawnTemplate:
					SetGameObjectVariable(GameObjectResult, component.SpawnTemplate,
					                      "SpawnPointGetProperty");
					break;
					
				case SpawnPointGameObjectProperties.LastSpawn:
					SetGameObjectVariable(GameObjectResult, component.LastSpawn,
					                      "SpawnPointGetProperty");
					break;
					
				case SpawnPointGameObjectProperties.Target:
					SetGameObjectVariable(GameObjectResult, component.Target,
					                      "SpawnPointGetProperty");
					break;

				// Reads the last element of SpawnedAI; for example, with 3 entries it reads index
				// 2.
				case SpawnPointGameObjectProperties.LastSpawnAI:
					GameObject lastAI;
					// A null list counts as empty, so aiCount is 0 and the variable is set to
					// null.
					int aiCount = (component.SpawnedAI != null) ? component.SpawnedAI.Count : 0;

					if (aiCount > 0)
					{
						AIController lastAIController = component.SpawnedAI[aiCount-1];
						// A null controller entry also yields null instead of throwing on
						// .gameObject.
						lastAI = ((lastAIController != null)) ? lastAIController.gameObject : null;
					}
					else
					{
						lastAI = null;
					}

					// Null is still written here, clearing any value the variable held before.
					SetGameObjectVariable(GameObjectResult, lastAI,
					                      "SpawnPointGetProperty");
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
