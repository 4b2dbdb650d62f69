namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	/// <summary>
	/// Reads one boolean property of a Searchable into a variable, sampled only at state entry.
	/// </summary>
	[ActionCategory("Welvidex")]
	[Tooltip("Set a variable with the value of a searchable's property.")]
	public class SearchableGetProperty : RefBase<Searchable>
	{
		[CheckForComponent(typeof(Searchable))]
		[Tooltip("The searchable game object to get properties from.")]
		public FsmOwnerDefault SearchableObject;

		[Tooltip("Which boolean property to return.")]
		public SearchableBoolProperties BoolProperty;

		[UIHint(UIHint.Variable)]
		[Tooltip("The boolean variable to set with the property.")]
		public FsmBool BoolResult;

		public override void Reset()
		{
			SearchableObject = null;

			BoolProperty = SearchableBoolProperties.None;
			BoolResult = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();
		
			// Get the Searchable component.
			Searchable component = GetRefComponent(SearchableObject);
			
			// Did we find the searchable function?
			if (component != null)
			{
				// Get the bool property.
				switch (BoolProperty)
				{
					// Do nothing, to make the collapsed switch easier to use.
					case SearchableBoolProperties.None:
					break;

					case SearchableBoolProperties.IsActive:
						// With no BoolResult bound, SetBoolVariable logs an error and writes
						// nothing.
						SetBoolVariable(BoolResult, component.IsActive, "SearchableGetProperty");
					break;

					case SearchableBoolProperties.IsSearched:
						// Evaluated once here. Later changes need the state entered again.
						SetBoolVariable(BoolResult, component.IsSearched(), "SearchableGetProperty");
					break;
				}
			}
			
			// We're finished, no need to update.
			Finish();
		}
	}
}
