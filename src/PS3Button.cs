using UnityEngine;

/// <summary>
/// The glyph of a PS3 pad button beside a prompt. Its sprite shows the atlas sprite named
/// "PS3_" and the button's name; with None it shows nothing.
/// </summary>
[AddComponentMenu("Welvidex/Input/PS3 Button")]
public class PS3Button : MonoBehaviour
{
	public UISprite sprite;

	[SerializeField]
	private InputPS3Buttons mButton = InputPS3Buttons.None;

	/// <summary>
	/// Setting the button changes the glyph at once.
	/// </summary>
	public InputPS3Buttons button
	{
		get { return mButton; }
		set { SetButton(value); }
	}

	public void SetButton(InputPS3Buttons newButton)
	{
		mButton = newButton;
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
			sprite.spriteName = (mButton == InputPS3Buttons.None) ? string.Empty : "PS3_" + mButton.ToString();
		}
	}
}
