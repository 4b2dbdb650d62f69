namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	/// <summary>
	/// Both switches run independently, so one action can fill the bool and the GameObject result
	/// together.
	/// </summary>
	[ActionCategory("Welvidex")]
	[Tooltip("Set a variable with the value of a sensor's property.")]
	public class SensorGetProperty : RefBase<Sensor>
	{
		[Tooltip("The sensor game object to get properties from.")]
		[CheckForComponent(typeof(Sensor))]
		public FsmOwnerDefault SensorObject;

		[Tooltip("Which boolean property to return.")]
		public SensorBoolProperties BoolProperty;

		[UIHint(UIHint.Variable)]
		[Tooltip("The boolean variable to set with the property.")]
		public FsmBool BoolResult;

		[Tooltip("Which game object property to return.")]
		public SensorGameObjectProperties GameObjectProperty;

		[UIHint(UIHint.Variable)]
		[Tooltip("The game object variable to set with the property.")]
		public FsmGameObject GameObjectResult;

		public override void Reset()
		{
			SensorObject = null;

			BoolProperty = SensorBoolProperties.None;
			BoolResult = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();
		
			// Get the Sensor component.
			Sensor component = GetRefComponent(SensorObject);
			
			// Did we find the sensor function?
			if (component != null)
			{
				// Get the bool property.
				switch (BoolProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SensorBoolProperties.None:
					break;

					case SensorBoolProperties.IsActive:
						SetBoolVariable(BoolResult, component.IsActive, "SensorGetProperty");
					break;
				}

				// Get the gameObject property.
				switch (GameObjectProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SensorGameObjectProperties.None:
					break;

					case SensorGameObjectProperties.SensedObject:
						// Sampled at entry only. Later detections need the state entered again.
						SetGameObjectVariable(GameObjectResult, component.LastTriggerObject, "SensorGetProperty");
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
