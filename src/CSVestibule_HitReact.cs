/*
 * Plays one hit-reaction clip for a character in a vestibule, with aiming turned off, and
 * completes when the clip finishes.
 */
using UnityEngine;

public class CSVestibule_HitReact : CSVestibuleBase
{

    public CSVestibule_HitReact(Character.CharacterFSM fsm, Character Character, CSVestibuleBase.Config config, CSVestibuleBase.VestibuleStateData data)
        : base(fsm, Character, config)
    {
        mData = data;

        AllowHitReactionOverlay = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        mData = null;
    }

    protected override void Enter(FSM.FSMState previousState)
    {
        // The default clip is kept while aiming, for an AI in high cover, and for a non-AI
        // character in a cover type not listed below.
        string AnimationName = "hit_bullet_front_shotgun";
        
        Vestibule.Type CoverType = mData.VestibuleObject.CoverType;
        bool Left = mData.Facing == Vestibule.Side.Left;
        
        //Not hit reacting on the wall
        if(mData.Phase != CSVestibuleBase.Phase.Inside_Aiming)
        { 
            // An AI in any cover other than high gets the light low-cover reaction. Other
            // characters get a side-specific clip by cover type, with Standing sharing the
            // low-cover clips.
            if(mCharacter.GetComponent<AIController>())
            {
                if(CoverType != Vestibule.Type.High)
                {
                    AnimationName = "low_cover_hit_react_light";
                }
            }
            else
            {
                switch(CoverType)
                {
                case Vestibule.Type.High: AnimationName = Left ? "high_cover_left_hit_react"	: "high_cover_right_hit_react"; break;
                case Vestibule.Type.Low:
                case Vestibule.Type.Standing: AnimationName = Left ? "low_cover_left_hit_react"	: "low_cover_right_hit_react"; break;
                }
            }
        }

        // Exit does not turn aiming back on.
        mCharacterAim.AimAllowed = false;
        mCharacterAnim.Play(AnimationName);

        return;
    }

    protected override void Exit(FSM.FSMState nextState)
    {
        return;
    }

    public override void Update()
    {
        if(mCharacterAnim.IsFinished())
        { 
            SetComplete();
        }
    }
}
