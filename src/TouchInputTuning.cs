/*
 * Draws an on-screen IMGUI panel of sliders that edit touch, aim and jump tuning values live, in
 * place, on the scene's TouchInput, player controller and character. It starts disabled, so
 * nothing draws until something enables it. Each enable looks the targets up again, and OnGUI lays
 * out the sliders only for the targets that were found.
 */
using UnityEngine;

public class TouchInputTuning : SingletonMonoBehaviour<TouchInputTuning>
{
	private TouchInput touchInput;
	private PlayerController pc;
	private Character playerCharacter;
	private float scroll;

	private bool expanded = true;

	protected override void Awake()
	{
		// Disabling here, before the base setup, keeps OnEnable and OnGUI from running until the
		// component is enabled on purpose.
		enabled = false;
		
		base.Awake();
	}

	/// <summary>
	/// The value is in seconds and is shown as whole milliseconds, floored. For example, 0.2537
	/// reads "253ms".
	/// </summary>
	private static void CombinedSliderMs(ref float value, float minValue, float maxValue, string label)
	{
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(label, GUILayout.Width (100));
		value = GUILayout.HorizontalSlider(value, minValue, maxValue, GUILayout.Width(300));
		GUILayout.Label(string.Format("{0}ms", Mathf.FloorToInt(value * 1000)));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}
	/// <summary>
	/// Shows the value with two decimals followed by the unit text, such as "0.75 %".
	/// </summary>
	private static void CombinedSlider(ref float value, float minValue, float maxValue, string label, string units)
    {
		
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width(100));
        value = GUILayout.HorizontalSlider(value, minValue, maxValue, GUILayout.Width(300));
        GUILayout.Label(string.Format("{0:F2} {1}", value, units));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
    }

	private void OnEnable()
	{
		touchInput = DMGameObject.FindComponent<TouchInput>();
		GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
		// If no object is tagged Player, pc and playerCharacter keep whatever they held before,
		// and their sliders are skipped while those are null.
		if (playerObject != null)
		{
			pc = playerObject.GetComponent<PlayerController>();
			playerCharacter = playerObject.GetComponent<Character>();
		}
	}
	

	private void OnGUI()
	{
		
		
		// GUI units are scaled so that 600 of them span the screen height. A 1080-pixel screen
		// gives a scale of 1.8.
		float scale = ((float)Screen.height)/(float)600;
		
		GUI.matrix = Matrix4x4.Scale(new Vector4(scale, scale, 1));
		
		GUILayout.BeginArea(new Rect(20, 20, Screen.width * 0.5f, 600));
		GUILayout.BeginVertical();
		{
			
			
			expanded = GUILayout.Toggle(expanded, "Touch Input Tuning");
			
			if (expanded)
			{
				// Only the vertical scroll offset is kept between frames, and the horizontal
				// offset is always reset to 0.
				scroll = GUILayout.BeginScrollView(new Vector2(0, scroll)).y;
				
			
				if (touchInput)
				{
				
					GUILayout.Label("Touch Input Tuning");
					CombinedSlider(ref touchInput.SmallDeviceScaling, 0f, 1f, "Small Device Scaling", "%");
					CombinedSliderMs(ref touchInput.SingleTapTime, 0f, 0.5f, "Single Tap");
					CombinedSliderMs(ref touchInput.DoubleTapTime, 0f, 0.5f, "Double Tap");
					CombinedSliderMs(ref touchInput.FastSwipeTime, 0, 0.5f, "Fast Swipe");
				
					CombinedSlider(ref touchInput.SwipeDirLengthX, 0f, 100f, "Minimum Swipe X", "px");
					CombinedSlider(ref touchInput.SwipeDirLengthY, 0f, 100f, "Minimum Swipe Y", "px");
				
					CombinedSlider(ref touchInput.StopMaxMove, 0f, 10f, "Swipe Stop movement", "px");
					CombinedSliderMs(ref touchInput.SwipeStopTime, 0f, 100f, "Swipe Stop time");
					
					CombinedSlider(ref touchInput.HoldMaxMove, 0f, 100, "Aim movement", "px");
					CombinedSliderMs(ref touchInput.HoldTime, 0f, 0.5f, "Hold time");
					
					
				}
				
				if(playerCharacter)
				{
					CombinedSliderMs(ref playerCharacter.StandAimConfig.EnterAimTime, 0f, 0.5f, "Enter Aim time");
				}
				if(pc)
				{
					CombinedSlider(ref pc.AimConfig.CoverAimSettings.AimTouchRate, 0f, 600, "Cover Aim Range", "px");
					CombinedSlider(ref pc.AimConfig.SideViewAimSettings.AimTouchRate, 0f, 600, "2D Aim Range", "px");
					CombinedSlider(ref pc.JumpConfig.DiagonalSwipeMinAngle, 0f, 90, "Diag Jump Min Angle", "deg");
					CombinedSlider(ref pc.JumpConfig.DiagonalSwipeMaxAngle, 0f, 90, "Diag Jump Max Angle", "deg");
				}
				
				// Sits inside the expanded branch so that it pairs with BeginScrollView only on
				// frames where the scroll view was opened.
				GUILayout.EndScrollView();
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
