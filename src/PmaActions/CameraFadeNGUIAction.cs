/*
 * Starts a CameraFadeNGUI fade from StartColor to EndColor over Duration, optionally disabling it
 * when the fade ends, and finishes at once. If no fade instance exists, it does nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    public class CameraFadeNGUIAction : FsmStateAction
    {
        public Color StartColor;
        public Color EndColor;
        public float Duration;
        public bool DisableOnEnd = true;

        public override void OnEnter()
        {
            base.OnEnter();
            
            if (CameraFadeNGUI.Instance != null)
            {
                CameraFadeNGUI.StartFade(StartColor, EndColor, Duration, DisableOnEnd);
            }
            
            Finish();
        }
        
    }
}
