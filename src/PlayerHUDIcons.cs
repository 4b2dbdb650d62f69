/*
 * Gives the player lazy access to two HUD elements, an interaction prompt and a grenade popup.
 * Each is created on first use by asking DMUIManager to show its prefab, and is cached if the
 * result has the expected type. Awake creates both and hides them at once, and OnDestroy destroys
 * them and clears the caches. The show and hide methods go through the properties, so they create
 * the element when it is needed and log a warning if it cannot be made.
 */
using UnityEngine;

public class PlayerHUDIcons : MonoBehaviour {

    public GameObject interactPromptPrefab;
    public GameObject grenadePopupPrefab;

    InteractPrompt _interactPrompt;
    GrenadePopup _grenadePopup;

    public InteractPrompt interactPrompt
    {
        get
        {
			// Creation is retried on each access while the cache is empty and the manager exists;
			// if the shown element is not an InteractPrompt, null is returned.
			if (_interactPrompt == null && SingletonMonoBehaviour<DMUIManager>.instance)
            {
				DMUIElement instance = SingletonMonoBehaviour<DMUIManager>.instance.Show(interactPromptPrefab);
                if (instance is InteractPrompt)
                {
                    _interactPrompt = instance as InteractPrompt;
                }
            }
            return _interactPrompt;
        }
    }

    public GrenadePopup grenadePopup
    {
        get
        {
			if (_grenadePopup == null && SingletonMonoBehaviour<DMUIManager>.instance)
			{
				DMUIElement instance = SingletonMonoBehaviour<DMUIManager>.instance.Show(grenadePopupPrefab);
				if (instance is GrenadePopup)
				{
					_grenadePopup = instance as GrenadePopup;
				}
			}
			return _grenadePopup;
        }
    }

	void Awake()
	{
		interactPrompt.HidePrompt();
		grenadePopup.HidePopupImmediately();
	}

	void OnDestroy()
	{
		DestroyImmediate(_grenadePopup);
		DestroyImmediate(_interactPrompt);
		_grenadePopup = null;
		_interactPrompt = null;
	}

    public void ShowInteractPrompt(Transform target, InteractPrompt.PromptType promptType)
    {
        if (interactPrompt)
        {
            interactPrompt.ShowPrompt(target, promptType);
        }
        else
        {
            Debug.LogWarning("Unable to instatiate Interact Prompt.");
        }
    }

    public void HideInteractPromptIfShowing(InteractPrompt.PromptType promptType)
    {
        // Hides only when the prompt has the given type and is currently showing;
        // HideInteractPrompt below skips the showing check.
        if (interactPrompt && interactPrompt.promptType == promptType && interactPrompt.showing)
        {
            interactPrompt.HidePrompt();
        }
    }

	public void HideInteractPrompt(InteractPrompt.PromptType promptType)
	{
		if (interactPrompt && interactPrompt.promptType == promptType)
		{
			interactPrompt.HidePrompt();
		}
	}

    public void ShowGrenadePopup(float timer, float windowLower, float windowUpper)
    {
        if (grenadePopup)
        {
            grenadePopup.ShowPopup(timer, windowLower, windowUpper);
        }
        else
        {
            Debug.LogWarning("Unable to instatiate Interact Prompt.");
        }
    }

    public void HideGrenadePopup()
    {
        if (grenadePopup)
        {
            grenadePopup.HidePopup();
        }
    }

}
