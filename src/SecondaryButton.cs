/*
 * Draws an optional on-screen GUI button and tracks its press phase from touches, exposed as a
 * singleton. Start converts Location from GUI coordinates, whose origin is top-left, into
 * mScreenRect, which uses the bottom-left origin of touch positions, and looks up TouchInput.
 * ShowButton adds or removes that rectangle from TouchInput's ignore list, so it must not be set
 * before Start has run. Each Update marks the button pressed if any touch lies inside the
 * rectangle, whether or not the button is shown.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Input/SecondaryButton")]
public class SecondaryButton : MonoBehaviour
{
    public static SecondaryButton Instance {
        get;
        private set;
    }

    public bool ShowButton {
        get { return mShowButton; }
        set {
            mShowButton = value;

            if (mShowButton) {
                // This uses the rectangle computed in Start, so later changes to Location are not
                // reflected here.
                mTouchInput.AddIgnoreRectangle(mScreenRect);
            } else {
                mTouchInput.RemoveIgnoreRectangle(mScreenRect);
            }
        }
    }

    public Rect Location;
    public string ButtonText {
        get;
        set;
    }
    public ButtonState.Phase ButtonPhase {
        get;
        private set;
    }

    private bool mShowButton;
    private Rect mScreenRect;
    private TouchInput mTouchInput;

    public bool IsPressed() {
        return ButtonState.IsPressed(ButtonPhase);
    }

    public bool IsDown() {
        return ButtonState.IsDown(ButtonPhase);
    }

    public bool IsReleased() {
        return ButtonState.IsReleased(ButtonPhase);
    }

    public bool IsUp() {
        return ButtonState.IsUp(ButtonPhase);
    }

    void Start ()
    {
        // Create singleton instance
        if (Instance == null) {
            Instance = this;
        } else {
            Debug.LogError("Multiple SecondaryButton instances created.");
        }

        // Set screen rect
        mScreenRect = Location;
        // Flips y into touch coordinates: with a 480-pixel-high screen, a Location.y of 10 and a
        // height of 50, the rectangle's y is 480 - 10 - 50 = 420.
        mScreenRect.y = Screen.height - Location.y - Location.height;

        // Set touch ignore rect
        mTouchInput = (TouchInput)FindObjectOfType(typeof(TouchInput));
        mTouchInput.AddIgnoreRectangle(mScreenRect);

        // Reset sets ShowButton to false, which removes the rectangle just added. The button is
        // left hidden, and its area is not ignored until ShowButton is set to true.
        Reset();
    }

    void OnGUI() {
        if (ShowButton) {
            GUI.Button(Location, ButtonText);
        }
    }

    public void Update() {
        // Find out whether the button phase
        bool isPressed = false;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (mScreenRect.Contains(t.position))
            {
                isPressed = true;
            }
        }

        // Update button phase
        ButtonPhase = ButtonState.Update(ButtonPhase, isPressed);
    }

    private void Reset() {
        ShowButton = false;
        ButtonText = string.Empty;
        ButtonPhase = ButtonState.Phase.Up;
    }
} // SecondaryButton
