// Stand-in for PlayMaker's FsmOwnerDefault (HutongGames.PlayMaker): an action's target, either the FSM's own object or a given one.
namespace HutongGames.PlayMaker
{
	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption;

		/// <summary>The object used when OwnerOption is SpecifyGameObject.</summary>
		public FsmGameObject GameObject { get; set; }
	}
}
