/*
 * PlayMaker action that sets a Sensor component's IsActive flag on state entry according to the
 * chosen Action, then finishes.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Tell a sensor object in the scene to execute an action.")]
	public class SensorAction : RefBase<Sensor>
	{
		[Tooltip("The sensor game object that should execute the action.")]
		[CheckForComponent(typeof(Sensor))]
		public FsmOwnerDefault SensorObject;

		[Tooltip("What the sensor should do.")]
		public Actions Action;

		public enum Actions
		{
			/// <summary>
			/// Reset default; selecting it only logs an error.
			/// </summary>
			None,

			Activate,
			Deactivate
		}

		public override void Reset()
		{
			SensorObject = null;

			Action = Actions.None;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// Get the Sensor component.
			Sensor component = GetRefComponent(SensorObject);
			
			// Did we find the sensor?
			if (component != null)
			{
				// Reached only when the owner has a Sensor; otherwise GetRefComponent has already
				// logged the problem.
				switch (Action)
				{
					case Actions.None:
						Debug.LogError("SensorAction: No action specified.");
					break;

					case Actions.Activate:
						component.IsActive = true;
					break;

					case Actions.Deactivate:
						component.IsActive = false;
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
