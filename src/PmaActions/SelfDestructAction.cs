/*
 * PlayMaker action that starts a SelfDestruct component's countdown with the given instigator,
 * skipping it when no target is set, then finishes.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Triggers self-destruct on a self-destructable object.")]
	public class SelfDestructAction : RefBase<SelfDestruct>
	{
		[Tooltip("The object that will self-destruct")]
		public SelfDestruct Target;

		[Tooltip("The character or object instigating the self-destruction. Set to the player to award points!")]
		public GameObject Instigator;
		
		public override void Reset()
		{
			// Instigator is not cleared here, so it keeps its previous value after Reset.
			Target = null;
		}
	
		public override void OnEnter()
		{
			base.OnEnter();
			if(Target) {
				Target.StartCountdown(Instigator); 
			}
			Finish();
		}
	}
}
