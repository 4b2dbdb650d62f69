/*
 * Pushes the chosen camera onto CameraManager's Script blend layer, using the chosen blend mode
 * and duration, and finishes at once. The camera object comes from the FSM's owner-default
 * setting.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Trigger a transition to a new camera.")]
    public class CameraCutAction : FsmStateAction
    {
        [Tooltip("The camera to transition to.")]
        public FsmOwnerDefault CameraObject;

        [Tooltip("What type of camera blend to use.")]
        public CameraManager.BlendModes CameraBlend;

        [Tooltip("How long to blend to the new camera.")]
        public float CameraBlendDuration;

        public override void Reset()
        {
            CameraObject = null;
            // The defaults give an instant change: the Cut mode with a zero blend duration.
            CameraBlend = CameraManager.BlendModes.Cut;
            CameraBlendDuration = 0.0f;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject camera = Fsm.GetOwnerDefaultTarget( CameraObject );
            if ( camera != null )
            {
                // This is the same Script layer that CameraResetAction resets, so the two actions
                // work as a pair.
                CameraManager.Push( camera, CameraManager.BlendLayers.Script, CameraBlend, CameraBlendDuration );
            }
            else
            {
                // A missing camera is only logged, and the action still finishes below.
                Debug.LogError( "CameraPushAction: Invalid CameraObject." );
            }

            Finish();
        }
    }
}
