/*
 * PlayMaker action that switches a Searchable component on or off by setting its IsActive flag
 * once on state entry, then finishes.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Tell a searchable object in the scene to execute an action.")]
	public class SearchableAction : RefBase<Searchable>
	{
		[CheckForComponent(typeof(Searchable))]
		[Tooltip("The searchable game object that should execute the action.")]
		public FsmOwnerDefault SearchableObject;

		[Tooltip("What the searchable should do.")]
		public Actions Action;

		public enum Actions
		{
			/// <summary>
			/// Default after Reset; choosing it only logs an error.
			/// </summary>
			None,
			
			Activate,
			Deactivate
		}

		public override void Reset()
		{
			SearchableObject = null;

			Action = Actions.None;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Get the Searchable component.
			Searchable component = GetRefComponent(SearchableObject);
			
			// Did we find the searchable function?
			if (component != null)
			{
				// When the target lacks the component, GetRefComponent has already logged the
				// problem and nothing is changed.
				switch (Action)
				{
					case Actions.None:
						Debug.LogError("SearchableAction: No action specified.");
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
