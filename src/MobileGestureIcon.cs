using UnityEngine;

/// <summary>
/// The icon of the touch gesture a prompt asks for. Its sprite shows the atlas sprite named
/// "Gesture_" and the gesture's name; with None it shows nothing. The prompt that owns it turns
/// the sprite on and off.
/// </summary>
[AddComponentMenu("Welvidex/Input/Mobile Gesture Icon")]
public class MobileGestureIcon : MonoBehaviour
{
	public UISprite sprite;
	public InputMobileGestures gesture = InputMobileGestures.None;

	public void SetGesture(InputMobileGestures newGesture)
	{
		gesture = newGesture;
		UpdateSprite();
	}

	public void Awake()
	{
		if (sprite == null)
		{
			sprite = GetComponent<UISprite>();
		}
		UpdateSprite();
	}

	private void UpdateSprite()
	{
		if (sprite != null)
		{
			sprite.spriteName = (gesture == InputMobileGestures.None) ? string.Empty : "Gesture_" + gesture.ToString();
		}
	}
}
