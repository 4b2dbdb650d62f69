/*
 * Moves a vent cover from closed through opening to open. Interact stores the character and
 * requests Open; Update turns that request into Opening, plays the sound and plays an animation
 * chosen by which side the character is on. When the animation stops, the cover object is
 * destroyed and an Opened event is sent. While open, the interaction ends once the character's
 * CSVent state is no longer active.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Interactables/Vent")]
public class Vent : Interactable
{
	public enum States
	{
		Closed,
		Open,
		Opening
	}

	public GameObject	Moveable;
	public AnimationClip    OpenForwardsAnimation;
	public AnimationClip    OpenBackwardsAnimation;
	public AudioSet		OpenSound;
	public float		SoundVolume = 1.0f;

	private States		mRequestedState;
	private Character	mCharacter;
	private Animation	mAnimation;
	private AnimationState	mAnimationState;
	private bool		mIsFirstUpdate;

	/// <summary>
	/// Opening counts as open.
	/// </summary>
	public bool	IsOpen { get { return State == States.Open || State == States.Opening; } }
	
	public States State { get; private set; }

	public States RequestedState { get { return mRequestedState; } }

	public void Open()
	{
		mRequestedState = States.Open;
		System.GC.Collect();
	}
	
	public bool	IsCharFacingForwards( Character character )
	{
		if( character != null )
		{
			// A positive dot means the vent lies ahead of the character along the vent's own
			// forward axis; a null character counts as not forwards.
			Vector3 offset = transform.position - character.transform.position;
			
			if( Vector3.Dot( offset, transform.forward ) > 0.0f )
			{	return true;	}
		}
		
		return false;
	}

	public override void	Interact( GameObject character )
	{
		base.Interact( character );

		mCharacter = character.GetComponent<Character>();
		Open();	
	}

	public override bool ShouldInteract()
	{
		return base.ShouldInteract();
	}

	public override bool ShouldDeinteract()
	{
		return mCharacter == null || !mCharacter.State<CSVent>().IsActive();
	}

	public override CSInteract GetInteractState(Character character)
	{
		return character.State<CSVent>();
	}

	public override InteractPrompt.PromptType GetPromptType()
	{
		return InteractPrompt.PromptType.Door;
	}

	private void Awake()
	{
		mAnimation = GetComponentInChildren<Animation>();
		// Without a Moveable cover, the vent starts open.
		State = Moveable != null ? States.Closed : States.Open;
	}

	private void Update()
	{
		mIsFirstUpdate = true;

		// Only a request to open acts, and only on a closed vent; any other request is dropped
		// when mRequestedState is overwritten below.
		if( mRequestedState != State )
		{
			if( mRequestedState == States.Open || mRequestedState == States.Opening )
			{
				if( State != States.Open && State != States.Opening )
				{
					State = States.Opening;
					
					PlaySound( OpenSound );
					PlayAnimation( IsCharFacingForwards( mCharacter ) ?
						       OpenForwardsAnimation : OpenBackwardsAnimation );
				}
			}
		}
		// Requests are used up each frame.
		mRequestedState = State;

		switch( State )
		{
			case States.Closed:
			{
				break;
			}

			case States.Open:
			{
				if( IsInteracting )
				{
					if (mCharacter == null || !mCharacter.State<CSVent>().IsActive()) {
						Deinteract();
					}
				}

				break;
			}

			case States.Opening:
			{
				// With no clip or Animation this returns true, so the vent becomes Open in the
				// same Update that started Opening.
				if( IsAnimationFinished() )
				{
					State = States.Open;
					// The cover object is removed once the animation ends.
					Destroy( Moveable );
					SendPmaEvent(PmaActions.VentEvent.Events.Opened);
				}

				break;
			}
		}
	}

	private void PlaySound( AudioSet audioSet )
	{
		if(	mIsFirstUpdate
		&&	audioSet != null )
		{
			audioSet.Play( gameObject, SoundVolume );
		}
	}

	private void PlayAnimation( AnimationClip clip )
	{
		mAnimationState = null;
		
		if( mAnimation != null
		&&  clip != null )
		{
			mAnimation.Play( clip.name );
			// Kept so IsAnimationFinished checks this clip by name.
			mAnimationState = mAnimation[ clip.name ];
		}
	}

	private bool IsAnimationFinished()
	{
		if( mAnimationState != null )
		{
			return !mAnimation.IsPlaying( mAnimationState.name );
		}

		return true;
	}

	//------------------------------------------------------------------
	/// <summary>
	/// Sends a PMA event with our instance as the first parameter.
	/// </summary>
	/// <param name="e">the event enum value</param>
	void	SendPmaEvent( PmaActions.VentEvent.Events e )
	{
		this.SendPmaEvent<Vent>( (int)e );
	}
}
