/*
 * Rumble playback bookkeeping. Each ActiveRumble records when a Rumble started and when it ends,
 * and samples the Rumble's big and little motor curves at the time elapsed since the start.
 */
using UnityEngine;

public class RumbleManager : MonoBehaviour 
{
    private class ActiveRumble
    {
        public ActiveRumble(Rumble rumble, float time)
        {
            RumbleObject = rumble;
            StartTime = time;
            // End time is the start plus the rumble's duration. A start of 10 with a duration of
            // 0.5 ends at 10.5.
            EndTime = time + rumble.GetDuration();
        }
        
        public float GetBigMotorValue(float currentTime)
        {
            return GetValue(currentTime, RumbleObject.BigMotorCurve);
        }
        
        public float GetLittleMotorValue(float currentTime)
        {
            return GetValue(currentTime, RumbleObject.LittleMotorCurve);
        }
        
        private float GetValue(float currentTime, AnimationCurve curve)
        {
            // Curves are sampled at the elapsed time, so a start of 10 read at 10.25 evaluates the
            // curve at 0.25. A missing curve yields 0, leaving that motor off.
            return curve != null ? curve.Evaluate(currentTime - StartTime) : 0.0f;
        }
        
        public Rumble RumbleObject;
        public float StartTime;
        public float EndTime;
    }
    
    public static void Play(Rumble rumble)
    {
    }
    
    private void Awake()
    {
    }

    private void OnDestroy()
    {
    }
    
    public static void StopRumble()
    {
    }
    
    public void LateUpdate()
    {
    }
}
