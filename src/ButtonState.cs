/// <summary>
/// A simple generic button state machine.
/// </summary>
public class ButtonState
{
	/// <summary>
	/// The phases of a button. 
	/// </summary>
	public enum Phase
	{
		Pressed,    // Frame on which button is first pressed
		Down,       // Frames after first pressed and before it is released
		Released,   // Frame on which button is released
		Up,         // Frames after released and before it is pressed again
	}
	
	public ButtonState()
	{
		
	}

	public Phase CurrentPhase
	{
		get;
		set;
	}

	public static bool IsPressed(Phase p)
	{
		return (p == Phase.Pressed);
	}

	public static bool IsDown(Phase p)
	{
		// Pressed counts as down and Released counts as up, so every phase satisfies exactly one
		// of IsDown and IsUp.
		return (p == Phase.Pressed || p == Phase.Down);
	}

	public static bool IsReleased(Phase p)
	{
		return (p == Phase.Released);
	}

	public static bool IsUp(Phase p)
	{
		return (p == Phase.Released || p == Phase.Up);
	}

	/// <summary>
	/// Pure transition. A three-frame hold followed by release yields Pressed, Down, Down,
	/// Released, Up. A press on the Released frame goes straight back to Pressed.
	/// </summary>
	public static Phase Update(Phase currentPhase, bool isDown)
	{
		Phase result = currentPhase;

		if(isDown)
		{
			// Any UP phases transition to PRESSED
			if(IsUp(currentPhase))
			{
				result = Phase.Pressed;
			}
			// PRESSED becomes DOWN
			else if(IsPressed(currentPhase))
			{
				result = Phase.Down;
			}
		}
		else
		{
			// Any DOWN phases transition to RELEASED
			if(IsDown(currentPhase))
			{
				result = Phase.Released;
			}
			// RELEASED becomes UP
			else if(IsReleased(currentPhase))
			{
				result = Phase.Up;
			}
		}

		return (result);
	}

	public void Update(bool isDown)
	{
		CurrentPhase = Update(CurrentPhase, isDown);
	}
}
