/*
 * PlayMaker action that, on entry, asks the ThumbOverlay singleton to play a gesture on the chosen
 * side, then finishes; it does nothing when no instance exists.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	public class ThumbPlayAnimation : FsmStateAction
	{
		public ThumbOverlay.Side ThumbSide;
		public ThumbOverlay.Gesture Gesture;

		public override void Reset()
		{
			base.Reset();

			// Both choices default to None after Reset.
			this.ThumbSide = ThumbOverlay.Side.None;
			this.Gesture = ThumbOverlay.Gesture.None;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			PerformAction();
			
			Finish();
		}

		public void PerformAction()
		{
			if (ThumbOverlay.Instance != null)
			{
				ThumbOverlay.Instance.PlayGesture(this.ThumbSide, this.Gesture);
			}
		}
	}
}
