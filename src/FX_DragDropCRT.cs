/*
 * A runtime test tool for a CRT screen effect. Pressing K starts AddToPostEffectManager2, which
 * finds the active object named "Post Effect Camera(Clone)" and deactivates it. It then appends
 * CRTEffectPrefab to its ScreenEffectManager's ScreenEffects array and reactivates the object,
 * waiting two frames around each step. It then takes the ScreenEffectCRT_Tweak from the child
 * named "CRT Tweak(Clone)". effect becomes true only after that lookup succeeds. That flag stops
 * further K presses from starting the coroutine, and it turns on OnGUI, whose sliders write
 * straight into the effect's public fields every GUI pass.
 */
using UnityEngine;
using System.Collections;

public class FX_DragDropCRT : MonoBehaviour
{
	// CRT effect to be created
	public ScreenEffect CRTEffectPrefab;
	
	// Script handling the CRT effect
	private ScreenEffectCRT_Tweak fxCRT;
	
	// Bool flag when effect has been created
	private bool effect;
	
	
	// Try to add effect to Global Post Effect Manager
	
	private void AddToPostEffectManager ()
	{
		// GameObject.Find searches only active objects, by exact name.
		GameObject globalFxCam = GameObject.Find("Post Effect Camera(Clone)");
		
		ScreenEffectManager sem = globalFxCam.GetComponent<ScreenEffectManager>();
		if (sem.AddScreenEffect(CRTEffectPrefab)) {
			// The created effect is looked up as a child named "CRT Tweak(Clone)" under the
			// manager's transform.
			fxCRT = sem.transform.Find("CRT Tweak(Clone)").GetComponent<ScreenEffectCRT_Tweak>();
			if (fxCRT == null) {
				Debug.LogError("Couldn't add CRT Effect to Screen Effect Manager");
			}
			else {
				effect = true;
			}
		}
	}
	
	private IEnumerator AddToPostEffectManager2 ()
	{
		GameObject postFxCam = GameObject.Find("Post Effect Camera(Clone)");
		// The camera object stays inactive while its effect array is replaced, and is re-enabled
		// only after two more frames.
		postFxCam.SetActive(false);
		
		yield return null;
		yield return null;
		
		ScreenEffectManager sem = postFxCam.GetComponent<ScreenEffectManager>();
		// Arrays have a fixed size, so the current effects are copied to a list, the prefab is
		// added, and a new array is assigned.
		var newEffects = new System.Collections.Generic.List<ScreenEffect>(sem.ScreenEffects);
		newEffects.Add(CRTEffectPrefab);
		
		sem.ScreenEffects = newEffects.ToArray();
		
		yield return null;
		yield return null;
		
		postFxCam.SetActive(true);
		
		yield return null;
		yield return null;
		
		fxCRT = sem.transform.Find("CRT Tweak(Clone)").GetComponent<ScreenEffectCRT_Tweak>();
		if (fxCRT == null) {
			Debug.LogError("Couldn't add CRT Effect to Screen Effect Manager");
			yield break;
		}
		
		effect = true;
	}
	
	private void Update () 
	{
		// Create CRT effect on KEY_PRESS
		
		if (Input.GetKeyDown(KeyCode.K) && !effect) {
			// effect turns true only at the end of the coroutine, so a K press during its waits
			// starts another run.
			StartCoroutine("AddToPostEffectManager2");
		}
	}
	
	
	// GUI Interface for changing CRT parameters on run
	
	private void OnGUI () 
    {
		// Nothing is drawn until the effect exists and has been found.
		if (!effect || fxCRT == null) {
			return;
		}
		
		GUILayout.Label("CRT Effect Test");
		
		// Scanlines lerp slider
		GUILayout.BeginHorizontal();
			GUILayout.Label("Scanlines", GUILayout.Width(100));
			
			// Slider ranges: scanlines 0 to 1, size 0 to 200, saturation 0 to 1, curvature -200 to
			// 200, grayscale overexposure -0.2 to 5.
			fxCRT.ScanlinesLerp = GUILayout.HorizontalSlider(
				fxCRT.ScanlinesLerp, 0.0f, 1.0f, GUILayout.Width(300));

			GUILayout.Label(fxCRT.ScanlinesLerp.ToString("0.000"), 
				GUILayout.Width(100));
		GUILayout.EndHorizontal();
		
		// Scanlines size slider
		GUILayout.BeginHorizontal();
			GUILayout.Label("Scanlines Scale", GUILayout.Width(100));
			
			fxCRT.ScanlinesSize = GUILayout.HorizontalSlider(
				fxCRT.ScanlinesSize, 0.0f, 200.0f, GUILayout.Width(300));

			// "000.000" pads to three whole digits, so 80 shows as 080.000.
			GUILayout.Label(fxCRT.ScanlinesSize.ToString("000.000"), 
				GUILayout.Width(100));
		GUILayout.EndHorizontal();
		
		// Saturation slider
		GUILayout.BeginHorizontal();
			GUILayout.Label("Saturation", GUILayout.Width(100));
			
			fxCRT.Saturation = GUILayout.HorizontalSlider(
				fxCRT.Saturation, 0.0f, 1.0f, GUILayout.Width(300));

			GUILayout.Label(fxCRT.Saturation.ToString("0.000"), 
				GUILayout.Width(100));
		GUILayout.EndHorizontal();
		
		// Curvature slider
		GUILayout.BeginHorizontal();
			GUILayout.Label("Curvature", GUILayout.Width(100));
			
			fxCRT.Curvature = GUILayout.HorizontalSlider(
				fxCRT.Curvature, -200.0f, 200.0f, GUILayout.Width(300));

			GUILayout.Label(fxCRT.Curvature.ToString("000.000"), 
				GUILayout.Width(100));
		GUILayout.EndHorizontal();
		
		// Grayscale overexposition slider
		GUILayout.BeginHorizontal();
			GUILayout.Label("Grayscale Overexposition", GUILayout.Width(100));
			
			fxCRT.GrayOverexp = GUILayout.HorizontalSlider(
				fxCRT.GrayOverexp, -0.2f, 5.0f, GUILayout.Width(300));

			GUILayout.Label(fxCRT.GrayOverexp.ToString("0.000"), 
				GUILayout.Width(100));
		GUILayout.EndHorizontal();
	}
}
