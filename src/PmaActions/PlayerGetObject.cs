/*
 * PlayMaker action that, on entering its state, stores the first object tagged "Player" in a
 * GameObject variable and then finishes.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	[Tooltip("Set a variable with the player game object.")]
	public class PlayerGetObject : FsmStateAction
	{
		[Tooltip("The GameObject variable to set with the player object.")]
		[UIHint(UIHint.Variable)]
		public FsmGameObject PlayerObject;

		public override void Reset()
		{
			PlayerObject = null;
		}
	
		public override void OnEnter()
		{
			base.OnEnter();

			// With no variable assigned, the lookup is skipped, but the action still finishes.
			if (PlayerObject != null)
			{
				PlayerObject.Value = GameObject.FindGameObjectWithTag("Player");
			}

			Finish();
		}
	}
}
