/*
 * Resets CameraManager's Script blend layer with the chosen blend mode and duration, then finishes
 * at once. It works as the counterpart of CameraCutAction, which pushes cameras onto that same
 * layer.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Trigger a transition to a new camera.")]
    public class CameraResetAction : FsmStateAction
    {

        [Tooltip("What type of camera blend to use.")]
        public CameraManager.BlendModes CameraBlend;

        [Tooltip("How long to blend to the new camera.")]
        public float CameraBlendDuration;

        public override void Reset()
        {
            CameraBlend = CameraManager.BlendModes.Cut;
            // The defaults give an instant cut back, with zero blend time.
            CameraBlendDuration = 0.0f;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            CameraManager.Reset( CameraManager.BlendLayers.Script, CameraBlend, CameraBlendDuration );

            Finish();
        }
    }
}
