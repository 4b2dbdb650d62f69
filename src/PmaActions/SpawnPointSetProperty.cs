namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	/// <summary>
	/// Shares the getter's property enums, so read-only choices can be picked here. They only log
	/// an error and change nothing.
	/// </summary>
	[ActionCategory("Welvidex")]
	[Tooltip("Set the value of a spawn point's property.")]
	public class SpawnPointSetProperty : RefBase<SpawnPoint>
	{
		[Tooltip("The spawn point game object to set the property on.")]
		[CheckForComponent(typeof(SpawnPoint))]
		public FsmOwnerDefault SpawnPointObject;
		
		[Tooltip("Which boolean property to set.")]
		public SpawnPointBoolProperties BoolProperty;

		[Tooltip("The boolean value to set on the spawn point.")]
		public FsmBool BoolValue;

		[Tooltip("Which integer property to set.")]
		public SpawnPointIntProperties IntProperty;
		
		[Tooltip("The integer value to set on the spawn point.")]
		public FsmInt IntValue;

		[Tooltip("Which game object property to set.")]
		public SpawnPointGameObjectProperties GameObjectProperty;

		[Tooltip("The game object value to set on the spawn point.")]
		public FsmGameObject GameObjectValue;

		public override void Reset()
		{
			SpawnPointObject = null;

			BoolProperty = SpawnPointBoolProperties.None;
			BoolValue = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();
		
			// Get the SpawnPoint component.
			SpawnPoint component = GetRefComponent(SpawnPointObject);
			
			// Did we find the spawn point function?
			if (component != null)
			{
				// Set the bool property.
				switch (BoolProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SpawnPointBoolProperties.None:
					break;
					
					case SpawnPointBoolProperties.IsActive:
						// A null BoolValue leaves IsActive unchanged. One set to None logs an
						// error and sets IsActive to false.
						if (BoolValue != null)
						{
							component.IsActive = GetBoolVariable(BoolValue, "SpawnPointSetProperty");
						}
					break;
				}
				
				// Set the int property.
				switch (IntProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SpawnPointIntProperties.None:
					break;
					
					// Selectable only because the enum is shared. It is reported, never written.
					case SpawnPointIntProperties.SpawnCount:
						Debug.LogError("SpawnPointSetProperty: SpawnCount is read only.");
					break;					
				}
				
				// Set the gameObject property.
				switch (GameObjectProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SpawnPointGameObjectProperties.None:
					break;
					
					case SpawnPointGameObjectProperties.LastSpawn:
						Debug.LogError("SpawnPointSetProperty: LastSpawn is read only.");
					break;

					case SpawnPointGameObjectProperties.LastSpawnAI:
						Debug.LogError("SpawnPointSetProperty: LastSpawnAI is read only.");
					break;

					case SpawnPointGameObjectProperties.SpawnTemplate:
						// With no variable bound, GetGameObjectVariable logs an error and returns
						// null, which clears the template.
						component.SpawnTemplate = GetGameObjectVariable(GameObjectValue,
						                                                "SpawnPointSetProperty");
					break;
					
					case SpawnPointGameObjectProperties.Target:
						// Same for Target: an unbound value clears it to null.
						component.Target = GetGameObjectVariable(GameObjectValue,
						                                         "SpawnPointSetProperty");
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
