using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Input/ActionButton")]
public class ActionButton : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to run Start. Later instances log an error and leave it unchanged.
	/// </summary>
	public static ActionButton Instance
	{
		get;
		private set;
	}

	public Rect Location;
	public bool ShowButton { get; set; }
	public string ButtonText { get; set; }
	public ButtonState.Phase ButtonPhase { get; private set; }

	/// <summary>
	/// Determines whether this button is pressed.
	/// </summary>
	public bool IsPressed()
	{
		return (ButtonState.IsPressed(ButtonPhase));
	}

	/// <summary>
	/// Determines whether this button is down.
	/// </summary>
	public bool IsDown()
	{
		return (ButtonState.IsDown(ButtonPhase));
	}

	/// <summary>
	/// Determines whether this button is released.
	/// </summary>
	public bool IsReleased()
	{
		return (ButtonState.IsReleased(ButtonPhase));
	}

	/// <summary>
	/// Determines whether this button is up.
	/// </summary>
	public bool IsUp()
	{
		return (ButtonState.IsUp(ButtonPhase));
	}
	#region Private
	
	private Rect mScreenRect;
	private bool mGuiButtonDown;
	private bool mDisableActionButtonForNow = true;
	
	#endregion
	
	#region MonoBehaviour Interface
	
	private void Start()
	{
		if(Instance == null)
		{ 
			Instance = this;
		}
		else
		{
			Debug.LogError("Multiple ActionButton instances created.");
		}
		
		Reset();
		
		// While this is true, Start deactivates the object right after Reset. OnGUI and Update
		// then stop running, and ButtonPhase stays Up.
		if(mDisableActionButtonForNow)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// Store approximate ignore box for main touch input - should probably tag Object and embed deeper
			mScreenRect = TouchInput.GUIRectToScreen(Location);

			// The rect is registered with TouchInput, so touches on the button are also ignored by
			// the main touch handling.
			TouchInput ti = (TouchInput)FindObjectOfType(typeof(TouchInput));
			ti.AddIgnoreRectangle(mScreenRect);
		}
	}
	
	void OnGUI()
	{
		if (ShowButton)
		{
			if (GUI.Button(Location, ButtonText))
			{
				mGuiButtonDown = true;
			}
			else
			{
				mGuiButtonDown = false;
			}
		}
	}
	
    public void Update()
    {
        // The GUI click and every touch inside mScreenRect are ORed together. Several touches in
        // the rect still count as one hold.
        bool currentGuiButtonDown = mGuiButtonDown;

        // Check for newly registered touches that fall inside the screen rect
        int touchCount = Input.touchCount;
        
        for (int i = 0; i < touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);

            if (mScreenRect.Contains(touch.position))
            {
                currentGuiButtonDown = true;
            }
        }

		// Stepped once per frame, so IsPressed holds only on the first frame of a hold.
		ButtonPhase = ButtonState.Update(ButtonPhase, currentGuiButtonDown);
    }
	
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// Unity also calls a method named Reset in the editor when the component is added or reset.
	/// </summary>
	private void Reset()
	{
		ShowButton = true;
		ButtonText = "Action";
		ButtonPhase = ButtonState.Phase.Up;
	}
	
	#endregion
}
