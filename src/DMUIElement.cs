/*
 * Base MonoBehaviour for UI elements that tracks whether the element is showing and finishes a
 * show or hide once the transition ends. ElementShowing and ElementHiding play the matching audio
 * set, and ElementTransitioned reads the showing flag to activate the object or to destroy or
 * deactivate it. Child lookups go by name, and widgets, labels, sprites and buttons are each kept
 * in a per-type dictionary after the first successful search. The label and sprite setters all
 * funnel into one core method that activates the child and applies only the parts its boolean
 * flags select. Static helpers load atlases from resources and wrap StringTable lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DMUIElement : MonoBehaviour {
	private const string DEFAULT_LABEL_NAME = "Label";
	private const string DEFAULT_SPRITE_NAME = "Sprite";

	public DMUIElementAnchorSide anchorSide;
	public bool ignorePlatformBorders = false;
	public bool panelOccluded = false;
	public bool destroyOnHide = false;

	public UITweener[] showTweens;
	public UITweener[] hideTweens;

	public AudioSet showAudio;
	public AudioSet hideAudio;

	/// <summary>
	/// Only successful lookups are stored, so a name with no matching child is searched again on
	/// every call, and an entry is never removed or refreshed once added.
	/// </summary>
	private Dictionary<string, UIWidget> _widgets = new Dictionary<string, UIWidget>();
	private Dictionary<string, UILabel>  _labels  = new Dictionary<string, UILabel>();
	private Dictionary<string, UISprite> _sprites = new Dictionary<string, UISprite>();
	private Dictionary<string, DMUIButton>  _buttons = new Dictionary<string, DMUIButton>();

	#region Properties
	/// <summary>
	/// Seeded from activeSelf in Awake and read by ElementTransitioned to decide whether the
	/// finished transition was a show or a hide.
	/// </summary>
	public bool showing {
		get;
		set;
	}

	public bool disableOnHide {
		get;
		set;
	}

	public bool disablePress {
		get;
		set;
	}
	#endregion

	#region Lifecycle
	/// <summary>
	/// An object that starts active in the scene therefore counts as already showing, and one that
	/// starts inactive counts as hidden.
	/// </summary>
	protected virtual void Awake() {
		showing = gameObject.activeSelf;
		// by default this element's gameObject is disabled once its hide animation has finished
		disableOnHide = true;
	}

	protected virtual void Start() {
		// Registration happens once, by the GameObject name, and only for elements flagged as
		// panel occluded.
		if (panelOccluded == true) {
			DMUIManager.instance.AddPanelOccluded(name);
		}
	}

	protected virtual void OnDestroy() {
	}
	#endregion

	#region Element Handling
	public virtual void ElementShowing() {
		DMUIManager.instance.Play(showAudio);
	}

	public virtual void ElementHiding() {
		DMUIManager.instance.Play(hideAudio);
	}

	public virtual void ElementTransitioned() {
		// ElementHidden runs before the object is destroyed or deactivated, so overrides still see
		// it live; destroyOnHide wins over disableOnHide, and with both false the object stays
		// active after hiding.
		if (this.showing == true) {
			DMUIManager.instance.SafeSetActive(gameObject, true);
			this.ElementShown();
		} else {
			ElementHidden();
			if (destroyOnHide == true) {
				UnityEngine.Object.Destroy(this.gameObject);
			} else if (disableOnHide == true) {
				DMUIManager.instance.SafeSetActive(gameObject, false);
			}
		}
	}

	protected virtual void ElementShown() {
	}

	protected virtual void ElementHidden() {
	}
	#endregion

	#region Child Handling
	public GameObject GetChild(string elementName) {
		return DMGameObject.FindChildByName(this, elementName);
	}

	/// <summary>
	/// Unlike the widget, label, sprite and button getters, these lookups are not cached and search
	/// the children on every call.
	/// </summary>
	public T GetChild<T>(string elementName) where T : Component {
		return DMGameObject.FindChildComponentByName<T>(this, elementName);
	}

	public DMUIElement GetChildElement(string elementName) {
		return GetChild<DMUIElement>(elementName);
	}

	/// <summary>
	/// Lets callers search any GameObject, not only one that carries a DMUIElement.
	/// </summary>
	public static DMUIElement GetChildElement(GameObject obj, string elementName) {
		return DMGameObject.FindChildComponentByName<DMUIElement>(obj, elementName);
	}

	public GameObject SetChildVisible(string elementName, bool value) {
		GameObject child = GetChild(elementName);
		if (child != null) {
			DMUIManager.instance.SetVisible(child, value);
		}
		// The child is returned even when null, so callers can tell whether the name matched.
		return child;
	}

	public void SetVisible(bool value) {
		DMUIManager.instance.SetVisible(gameObject, value);
	}
	#endregion

	#region Widget Handling
	public UIWidget GetWidget(string elementName) {
		UIWidget widget = null;
		// The first call for a name such as "Title" searches the children and stores the widget,
		// and later calls return the stored widget without searching.
		if (_widgets.ContainsKey(elementName) == true) {
			widget = _widgets[elementName];
		} else {
			widget = DMGameObject.FindChildComponentByName<UIWidget>(this, elementName);
			if (widget != null) {
				_widgets.Add(elementName, widget);
			}
		}
		return widget;
	}

	public UIWidget SetChildColor(string elementName, Color color) {
		UIWidget widget = GetWidget(elementName);
		if (widget != null) {
			widget.color = color;
			return widget;
		} else {
			// A missing child logs a warning and returns null instead of throwing.
			Debug.LogWarning("No child UIWidget found named: " + elementName);
			return null;
		}
	}

	public void SetChildMasked(string elementName, bool value) {
		GameObject child = GetChild(elementName);
		if (child != null) {
			DMUIManager.instance.SetMask(child, value);
		} else {
			Debug.LogWarning("No child found to mask for: " + elementName);
		}
	}

	public void SetMask(bool state) {
		DMUIManager.instance.SetMask(gameObject, state);
	}
	#endregion

	#region Panel Handling
	public void ShowChildElement(string elementName) {
		DMUIElement element = this.GetChildElement(elementName);
		if (element != null) {
			DMUIManager.instance.Show(element);
		}
	}

	public void HideChildElement(string elementName, bool playTween) {
		DMUIElement element = this.GetChildElement(elementName);
		if (element != null) {
			DMUIManager.instance.Hide(element, playTween);
		}
	}
	#endregion

	#region Label Handling
	public UILabel GetLabel() {
		// Uses the child named "Label" as the default target.
		return GetLabel(DEFAULT_LABEL_NAME);
	}
	
	public UILabel GetLabel(string elementName) {
		// Get UILabel if already loaded
		UILabel label = null;
		if (_labels.ContainsKey(elementName) == true) {
			label = _labels[elementName];
		} else {
			// If not loaded - search child and store it if found
			label = DMGameObject.FindChildComponentByName<UILabel>(this, elementName);
			if (label != null) {
				_labels.Add(elementName, label);
			}
		}
		return label;
	}

	public UILabel SetLabel(string text) {
		// The two booleans tell the core method whether to apply color and position, so the
		// Color.black and Vector2.zero passed here are ignored.
		return SetLabel(DEFAULT_LABEL_NAME, text, false, Color.black, false, Vector2.zero);
	}

	public UILabel SetLabel(string elementName, string text) {
		return SetLabel(elementName, text, false, Color.black, false, Vector2.zero);
	}

	public UILabel SetLabel(string text, Color color, Vector2 position) {
		return SetLabel(DEFAULT_LABEL_NAME, text, true, color, true, position);
	}

	public UILabel SetLabel(string elementName, string text, Color color) {
		return SetLabel(elementName, text, true, color, false, Vector2.zero);
	}

	public UILabel SetLabel(string elementName, string text, Color color, Vector2 position) {
		return SetLabel(elementName, text, true, color, true, position);
	}
	
	// Core label setting functionality
	private UILabel SetLabel(string elementName, string text, bool setColor, Color color, bool setPosition, Vector2 position) {
		UILabel label = GetLabel(elementName);
		if (label != null) {
			label.gameObject.SetActive(true);
			
			// Make sure label is visible and set it's text
			label.text = text;
			
			// Set label color
			if (setColor == true) {
				label.color = color;
			}
			
			// Set position of text
			if (setPosition == true) {
				// Only x and y are replaced and z is kept, so a label at z 2 moved to (10, -5)
				// ends at (10, -5, 2).
				label.transform.localPosition = new Vector3(position.x, position.y, label.transform.localPosition.z);
			}
		}
		return label;
	}
	#endregion

	#region Sprite Handling
	// Utility
	public static UIAtlas GetAtlas(string atlasName) {
		// An atlas named "Icons" loads from "Atlases/Icons". On failure it logs an error and
		// returns null, and SetSprite then keeps the sprite's current atlas.
		GameObject atlasPrefab = DMResources.Load("Atlases/" + atlasName, typeof(GameObject)) as GameObject;
		if (atlasPrefab != null) {
			return atlasPrefab.GetComponent<UIAtlas>();
		} else {
			Debug.LogError("Failed to find sprite atlas: " + atlasName);
		}
		return null;
	}
	
	public UISprite GetSprite() {
		return GetSprite(DEFAULT_SPRITE_NAME);
	}
	
	public UISprite GetSprite(string elementName) {
		UISprite sprite = null;
		if (_sprites.ContainsKey(elementName) == true) {
			sprite = _sprites[elementName];
		} else {
			// If not loaded - search child and store it if found
			sprite = DMGameObject.FindChildComponentByName<UISprite>(this, elementName);
			if (sprite != null) {
				_sprites.Add(elementName, sprite);
			}
		}
		return sprite;
	}

	public UISprite SetSprite(string spriteName) {
		// A null atlas tells the core method to keep whatever atlas the sprite already has.
		return SetSprite(DEFAULT_SPRITE_NAME, (UIAtlas)null, spriteName, false, Vector2.zero, false, Vector2.zero);
	}

    public UISprite SetSprite(string elementName, string spriteName) {
        return SetSprite(elementName, (UIAtlas)null, spriteName, false, Vector2.zero, false, Vector2.zero);
    }

    public UISprite SetSprite(string elementName, string spriteName, Vector2 position) {
        return SetSprite(elementName, (UIAtlas)null, spriteName, true, position, false, Vector2.zero);
    }

	public UISprite SetSprite(string elementName, UIAtlas atlas, string spriteName) {
		return SetSprite(elementName, atlas, spriteName, false, Vector2.zero, false, Vector2.zero);
	}

    public UISprite SetSprite(string elementName, UIAtlas atlas, string spriteName, Vector2 position) {
        return SetSprite(elementName, atlas, spriteName, true, position, false, Vector2.zero);
    }

	public UISprite SetDefaultSprite(string atlasName, string spriteName) {
		return SetSprite(DEFAULT_SPRITE_NAME, GetAtlas(atlasName), spriteName, false, Vector2.zero, false, Vector2.zero);
	}

	public UISprite SetSprite(string elementName, string atlasName, string spriteName) {
		return SetSprite(elementName, GetAtlas(atlasName), spriteName, false, Vector2.zero, false, Vector2.zero);
	}

	public UISprite SetSprite(string elementName, string atlasName, string spriteName, bool setPosition, Vector2 pos, Vector2 scale) {
		// Scale is always applied here, while position is applied only when the caller asks.
		return SetSprite(elementName, GetAtlas(atlasName), spriteName, setPosition, pos, true, scale);
	}

    public UISprite SetSprite(string elementName, string atlasName, string spriteName, Vector2 position) {
        return SetSprite(elementName, GetAtlas(atlasName), spriteName, true, position, false, Vector2.zero);
    }

    public UISprite SetSprite(string elementName, string atlasName, string spriteName, Vector2 position, Vector2 scale) {
        return SetSprite(elementName, GetAtlas(atlasName), spriteName, true, position, true, scale);
    }

	public UISprite SetSprite(string elementName, UIAtlas atlas, string spriteName, bool setPosition, Vector2 position, bool setScale, Vector2 scale) {
		UISprite sprite = GetSprite(elementName);
		// The sprite is found by name through the cache first, then handed to the static core.
		return SetSprite(elementName, atlas, sprite, spriteName, setPosition, position, setScale, scale);
	}

	public static UISprite SetSprite(string elementName, string atlasName, UISprite sprite, string newSpriteName) {
		return SetSprite(elementName, GetAtlas(atlasName), sprite, newSpriteName, false, Vector2.zero, false, Vector2.zero);
	}

	public static UISprite SetSprite(string elementName, UISprite sprite, string newSpriteName) {
		// Unlike the core overload, this neither activates nor null-checks the sprite, so sprite
		// must be non-null; on a missing atlas or name it returns null and leaves spriteName
		// unchanged.
		if (sprite.atlas == null) {
			Debug.LogWarning("Sprite '" + elementName + "' doesn't have valid atlas!");
			return null;
		}
		if (sprite.atlas.HasSprite(newSpriteName) == false) {
			Debug.LogWarning("Sprite '" + newSpriteName + "' not found in atlas: " + sprite.atlas.name);
			return null;
		}
		sprite.spriteName = newSpriteName;
		sprite.MakePixelPerfect();
		return sprite;
    }

    public static UISprite SetSprite(string elementName, UIAtlas atlas, UISprite sprite, string spriteName, bool setPosition, Vector2 position, bool setScale, Vector2 scale) {
		// The implicit UnityEngine.Object conversion makes this false for a null or destroyed
		// sprite, in which case nothing changes and the sprite is returned as is.
		if (sprite) {
			sprite.gameObject.SetActive(true);
			
			// Set atlas and sprite image
			if (atlas != null) {
				sprite.atlas = atlas;
			}
			if (sprite.atlas) {
				// An unknown name only logs a warning and keeps the old image; position and scale
				// are still applied and the sprite is still returned.
				if (sprite.atlas.HasSprite(spriteName) == true) {
					sprite.spriteName = spriteName;
					sprite.MakePixelPerfect();
				} else {
					Debug.LogWarning("Sprite '" + spriteName + "' not found in atlas: " + sprite.atlas.name);
				}
			} else {
				Debug.LogWarning("Sprite '" + elementName + "' doesn't have valid atlas!");
			}
			
			// Set position of sprite
			if (setPosition == true) {
				sprite.transform.localPosition = new Vector3(position.x, position.y, sprite.transform.localPosition.z);
			}

			// Scale is set after MakePixelPerfect, so the requested x and y scale is what remains,
			// with z kept from before.
			if (setScale == true) {
				sprite.transform.localScale = new Vector3(scale.x, scale.y, sprite.transform.localScale.z);
			}
		}
		return sprite;
	}
	#endregion

	#region Button Handling
	public DMUIButton GetButton(string elementName) {
		DMUIButton button = null;
		// Same caching as the other getters: stored on the first successful find, searched again
		// while missing.
		if (_buttons.ContainsKey(elementName) == true) {
			button = _buttons[elementName];
		} else {
			button = DMGameObject.FindChildComponentByName<DMUIButton>(this, elementName);
			if (button != null) {
				_buttons.Add(elementName, button);
			}
		}
		return button;
	}
	#endregion

	#region String Handling
	public static string GetString(string identifier) {
		return StringTable.GetEntry(identifier);
	}

	public static string GetString(string identifier, Hashtable replacements) {
		// The replacements table is passed unchanged to StringTable.GetEntry.
		return StringTable.GetEntry(identifier, replacements);
	}

	public static string GetUpperString(string identifier) {
		return ToUpperString(GetString(identifier));
	}

	public static string GetUpperString(string identifier, Hashtable replacements) {
		return ToUpperString(GetString(identifier, replacements));
	}

	public static string ToUpperString(string str) {
		// Null passes through unchanged; after uppercasing, the one brand word is put back in its
		// mixed-case spelling so it alone is not all capitals.
		if (str != null) {
			str = str.ToUpper();
			str = str.Replace("PLAYSTATION", "PlayStation");
		}
		return str;
	}
	#endregion
}
