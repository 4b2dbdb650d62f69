/*
 * PlayMaker action that, on entry, tells the ThumbOverlay singleton to stop the gesture on the
 * chosen side, if an instance exists, then finishes.
 */
namespace PmaActions
{
	using UnityEngine;
	using HutongGames.PlayMaker;

	[ActionCategory("Welvidex")]
	public class ThumbStopAnimation : FsmStateAction
	{
		public ThumbOverlay.Side ThumbSide;

		public override void Reset()
		{
			base.Reset();

			this.ThumbSide = ThumbOverlay.Side.None;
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
				ThumbOverlay.Instance.StopGesture(this.ThumbSide);
			}
		}
	}
}
