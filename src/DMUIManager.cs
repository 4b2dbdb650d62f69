/*
 * Keeps one lazily resolved reference per UI element, keyed by the text after the last slash of
 * its name. The element is found in the scene or instantiated from a prefab under an anchor, a 3D
 * panel or a shared screen object. Showing and hiding run the element's show or hide tweens, then
 * notify the element and, for panels, the panel itself. Panels sit in per-depth stacks, and the
 * highest depth is treated as on top. A single popup lives outside the stacks and suspends the top
 * panel while it is open. Each frame, Update sends virtual button presses to the popup or to the
 * current panels and turns an unhandled Enter into a click on the selected object, while
 * LateUpdate deactivates objects queued by SafeSetActive; the class also plays UI sounds and
 * releases references through CleanUp.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

public class DMUIManager : SingletonMonoBehaviour<DMUIManager> 
{
	/// <summary>
	/// Root prefabs are loaded from the Roots subfolder and element prefabs from the Elements
	/// subfolder of this folder, both through DMResources.Load.
	/// </summary>
	const string UI_PREFAB_PATH = "UI";

	/// <summary>
	/// When true, the showing, panel and pop operations write their actions through Log, which
	/// checks this flag again before printing.
	/// </summary>
	public bool verbose = false;
	
	/// <summary>
	/// Record for each anchor cached in _anchors, keeping the settings its key was built from so
	/// that the border setter can reapply offsets to it later.
	/// </summary>
	private class DMUIAnchor
	{
		public UIAnchor anchor;
		public int layer;
		public DMUIElementAnchorSide side;
		public bool ignorePlatformBorders;
		
		public DMUIAnchor(UIAnchor anchor, int layer, DMUIElementAnchorSide side, bool ignorePlatformBorders)
		{
			this.anchor = anchor;
			this.layer = layer;
			this.side = side;
			this.ignorePlatformBorders = ignorePlatformBorders;
		}
		
		/// <summary>
		/// Only the reference is dropped; the anchor object itself stays in the scene.
		/// </summary>
		public void Unload()
		{
			anchor = null;
		}
	}
	
	/// <summary>
	/// UIRoot per layer number, filled by GetRoot so the scene search or prefab load runs once per
	/// layer.
	/// </summary>
	Dictionary<int, UIRoot> _roots = new Dictionary<int, UIRoot>();
	/// <summary>
	/// Keyed by strings built in GetAnchor; for example, layer 5, side Top, bordered gives
	/// "5-Top-Bordered".
	/// </summary>
	Dictionary<string, DMUIAnchor> _anchors = new Dictionary<string, DMUIAnchor>();
	
	/// <summary>
	/// Lazy handle for one UI element, stored in _references under its element key. The scene
	/// object, its DMUIElement and its DMUIPanel are each looked up at most once, guarded by the
	/// matching Checked flag, so a failed lookup is not retried on later reads.
	/// </summary>
	private class DMUIReference
	{
		public string name;
		
		private GameObject _gameObject;
		private bool _gameObjectChecked;
		
		private DMUIElement _element;
		private bool _elementChecked;
		
		private DMUIPanel _panel;
		private bool _panelChecked;

		/// <summary>
		/// initialized makes the first SetShowing apply even when the state already matches;
		/// tweened holds the last direction applied by SetShowing or PlayTween; occluded marks
		/// references hidden by HidePanelOccluded so that ShowPanelOccluded restores only those.
		/// </summary>
		public bool initialized;
		public bool tweened;
		public bool occluded;
		
		public DMUIReference(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// The prefab is kept so that the gameObject getter instantiates it instead of loading a
		/// prefab by name.
		/// </summary>
		public DMUIReference(GameObject prefab)
		{
			name = GetElementKey(prefab);
			this.prefab = prefab;
		}		

		/// <summary>
		/// Wraps an element that already exists, so its object is cached and no search or
		/// instantiation happens.
		/// </summary>
		public DMUIReference(DMUIElement element)
		{
			name = GetElementKey(element.name);
			_gameObject = element.gameObject;
			_element = element;
		}

		public GameObject prefab
		{
			get;
			set;
		}

		/// <summary>
		/// Resolution order: search the scene for an object named after the last path part of name
		/// and move it under GetParent; otherwise instantiate the prefab, loading it by the full
		/// stored name when none was given, and warn when that fails.
		/// </summary>
		public GameObject gameObject
		{
			get
			{
				if (_gameObject == null && _gameObjectChecked == false)
				{
					_gameObjectChecked = true;
					// Path.GetFileNameWithoutExtension drops the folders and any extension, so
					// "Frontend/MainMenuPanel" is searched for as "MainMenuPanel".
					string _name = System.IO.Path.GetFileNameWithoutExtension(name);
					_gameObject = GameObject.Find(_name);
					if (_gameObject == null)
					{
						if (prefab == null)
						{
							// The full name is used here, so "Frontend/MainMenuPanel" loads from
							// the Frontend subfolder of the element prefabs.
							prefab = DMUIManager.LoadPrefab(name);
						}
						if (prefab != null)
						{
							// InstantiateElement places the new object under the parent chosen
							// from the prefab's DMUIElement settings, or under the screen object.
							_gameObject = instance.InstantiateElement(prefab);
						}
						else
						{
							Debug.LogWarning("Failed to find UI element: " + name);
						}
					}
					else
					{
						// An object found in the scene is moved under the same parent that a new
						// instance would get.
						var parent = instance.GetParent(_gameObject);
						DMGameObject.AddChild(parent, _gameObject);
					}
				}
				return _gameObject;
			}
		}
		
		public DMUIElement element
		{
			get
			{
				// Reading gameObject here can itself find or instantiate the object.
				if (_element == null && gameObject != null && _elementChecked == false)
				{
					_elementChecked = true;
					_element = gameObject.GetComponent<DMUIElement>();
				}
				return _element;
			}
		}
		
		public DMUIPanel panel
		{
			get
			{
				if (_panel == null && gameObject != null && _panelChecked == false)
				{
					_panelChecked = true;
					_panel = gameObject.GetComponent<DMUIPanel>();
				}
				return _panel;
			}
		}
		
		/// <summary>
		/// Validity is checked through the lazy getter, so asking whether a reference is valid can
		/// create its object.
		/// </summary>
		public bool valid
		{
			get
			{
				return gameObject != null;
			}
		}

		public UITweener[] showTweens
		{
			get
			{
				if (element)
				{
					return element.showTweens;
				}
				return null;
			}
		}
		
		public UITweener[] hideTweens
		{
			get
			{
				if (element)
				{
					return element.hideTweens;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Reports false when the object has no DMUIElement.
		/// </summary>
		public bool showing
		{
			get
			{
				return element != null ? element.showing : false;
			}
		}

		/// <summary>
		/// Unity's Destroy is deferred to the end of the frame, while DestroyImmediate acts at
		/// once. Cached components are cleared, but name and the state flags are kept.
		/// </summary>
		public void Unload(bool immediate = false)
		{
			prefab = null;
			if (immediate)
			{
				GameObject.DestroyImmediate(_gameObject);
			}
			else
			{
				GameObject.Destroy(_gameObject);
			}
			_gameObject = null;
			_element = null;
			_panel = null;
		}
		
		/// <summary>
		/// Keeps only the text after the last slash: "Frontend/MainMenuPanel" becomes
		/// "MainMenuPanel", and a name without a slash is returned as is. This is the key into
		/// _references, so names that differ only in folder share one reference.
		/// </summary>
		public static string GetElementKey(string name)
		{
			const char delimiter = '/';
			int lastSlashIndex = name.LastIndexOf(delimiter);
			if (lastSlashIndex >= 0)
			{
				name = name.Substring(lastSlashIndex + 1);
			}
			return name;
		}
		
		public static string GetElementKey(GameObject prefab)
		{
			return GetElementKey(prefab.name);
		}
	}
	
	
	/// <summary>
	/// Every reference known to the manager, keyed by GetElementKey.
	/// </summary>
	Dictionary<string, DMUIReference> _references = new Dictionary<string, DMUIReference>();

	/// <summary>
	/// References registered through AddPanelOccluded. They are hidden whenever a panel is added to
	/// a stack and shown again when no current panel remains.
	/// </summary>
	List<DMUIReference> _panelOccluded = new List<DMUIReference>();
	
	/// <summary>
	/// One list per panel depth; the last entry of each list is the current panel at that depth.
	/// </summary>
	Dictionary<int, List<DMUIReference>> _panelStack = new Dictionary<int, List<DMUIReference>>();

	/// <summary>
	/// First color seen for each widget, used by SetMask to darken from and to restore.
	/// </summary>
	Dictionary<UIWidget, Color> _defaultColors = new Dictionary<UIWidget, Color>();

	/// <summary>
	/// Highest key in _panelStack, or -1 once UpdateTopPanelStackDepth finds no stacks.
	/// _panelStackDepths holds the cached keys sorted from highest to lowest.
	/// </summary>
	private int _topPanelStackDepth = 0;
	private int[] _panelStackDepths = null;
	
	/// <summary>
	/// Setting this re-offsets every cached anchor except those created with ignorePlatformBorders.
	/// Anchors created later get the current value in GetAnchor.
	/// </summary>
	public Vector2 border
	{
		get
		{
			return _border;
		}
		set
		{
			_border = value;
			// Update border of every preloaded anchor
			foreach (var anchorInfo in _anchors.Values)
			{
				UpdateAnchorBorder(anchorInfo, _border);
			}
		}
	}
	
	private static void UpdateAnchorBorder(DMUIAnchor anchorInfo, Vector2 border)
	{
		if (!anchorInfo.ignorePlatformBorders)
		{
			// Update anchorage offset to be border
			UpdateAnchorBorder(anchorInfo.anchor, border);
		}
	}
	
	/// <summary>
	/// Pushes the anchor inward from its screen edge: x is used for left and right edges, y for top
	/// and bottom, with signs pointing toward the centre. For example, border (10, 20) on TopRight
	/// gives offset (-10, -20); Center matches no case and keeps its offset.
	/// </summary>
	public static void UpdateAnchorBorder(UIAnchor anchor, Vector2 border)
	{
		switch (anchor.side)
		{
		case UIAnchor.Side.Top: // Align to top
			anchor.relativeOffset = new Vector2(0, -border.y);
			break;
		case UIAnchor.Side.Bottom: // Align to bottom
			anchor.relativeOffset = new Vector2(0, border.y);
			break;
		case UIAnchor.Side.TopLeft: // Top left corner
			anchor.relativeOffset = new Vector2(border.x, -border.y);
			break;
		case UIAnchor.Side.TopRight: // Top right corner
			anchor.relativeOffset = new Vector2(-border.x, -border.y);
			break;
		case UIAnchor.Side.BottomLeft: // Bottom left corner
			anchor.relativeOffset = new Vector2(border.x, border.y);
			break;
		case UIAnchor.Side.BottomRight: // Bottom right corner
			anchor.relativeOffset = new Vector2(-border.x, border.y);
			break;
		case UIAnchor.Side.Left: // Align to left
			anchor.relativeOffset = new Vector2(border.x, 0);
			break;
		case UIAnchor.Side.Right:  // Align to right
			anchor.relativeOffset = new Vector2(-border.x, 0);
			break;
		}
	}

	public int GetReferenceCount()
	{
		return _references.Count;
	}
	
	/// <summary>
	/// Asking for a depth that has no stack creates and stores an empty list and refreshes the
	/// depth cache. Callers therefore always get a list back, but even a query adds an entry to
	/// _panelStack.
	/// </summary>
	private List<DMUIReference> GetPanelStack(int depth)
	{
		if (_panelStack.ContainsKey(depth))
		{
			return _panelStack[depth];
		}
		
		var newList = new List<DMUIReference>();
		_panelStack[depth] = newList;

		// Recalculate the top panel depth
		UpdateTopPanelStackDepth();

		return newList;
	}

	/// <summary>
	/// This value is cached for speed
	/// </summary>
	private int[] GetPanelStackDepths(bool refresh)
	{
		if (_panelStackDepths == null || refresh)
		{
			_panelStackDepths = new int[_panelStack.Count];
			_panelStack.Keys.CopyTo(_panelStackDepths, 0);
			// Sorted highest first; for example, keys {0, 2, 1} become [2, 1, 0], so index 0 is
			// the top depth.
			Array.Sort(_panelStackDepths, CompareIntInverse);
		}
		return _panelStackDepths;
	}
	
	private int CompareIntInverse(int a, int b)
	{
		return b.CompareTo(a);
	}

	/// <summary>
	/// Refreshes the top panel depth from the cached PanelStaDepths array.
	/// <note>GetPanelStackDepths forces an update of the cache if it is dirty.</note>
	/// </summary>
	private void UpdateTopPanelStackDepth()
	{
		int[] depths = GetPanelStackDepths(true);
		if (depths.Length > 0)
		{
			_topPanelStackDepth = depths[0];
		}
		else
		{
			_topPanelStackDepth = -1;
		}
	}

	private int GetTopPanelStackDepth()
	{
		return _topPanelStackDepth;
	}
	
	private List<DMUIReference> GetTopPanelStack()
	{
		return GetPanelStack(_topPanelStackDepth);
	}

	/// <summary>
	/// Returns the most recently added entry at that depth, or null when that stack is empty. A
	/// missing stack is created empty by GetPanelStack.
	/// </summary>
	private DMUIReference GetCurrentPanelReference(int depth)
	{
		var stack = GetPanelStack(depth);
		if (stack != null)
		{
			return stack.Count > 0 ? stack[stack.Count-1] : null;
		}
		else
		{
			return null;
		}
	}
	
	private DMUIReference GetCurrentTopPanelReference()
	{
		return GetCurrentPanelReference(_topPanelStackDepth);
	}

	/// <summary>
	/// Searches the stacks of every depth, top first, matching the element key, so
	/// "Frontend/MainMenuPanel" and "MainMenuPanel" find the same panel.
	/// </summary>
	public DMUIPanel FindPanel(string panelName)
	{
		var key = DMUIReference.GetElementKey(panelName);
		foreach (var depth in GetPanelStackDepths(false))
		{
			foreach (var reference in GetPanelStack(depth))
			{
				if (DMUIReference.GetElementKey(reference.name) == key)
				{
					return reference.panel;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Compares the stored name exactly rather than the element key, so the name must be spelled as
	/// it was when the reference was created.
	/// </summary>
	public DMUIPanel FindPanel(string panelName, int depth)
	{
		var stack = GetPanelStack(depth);
		for (int i=0; i<stack.Count; ++i)
		{
			if (stack[i].name == panelName)
			{
				return stack[i].panel;
			}
		}
		return null;
	}

	public DMUIPanel GetCurrentTopPanel()
	{
		var panel = GetCurrentTopPanelReference();
		if (panel != null)
		{
			return panel.panel;
		}
		return null;
	}
	
	public DMUIPanel GetCurrentPanel(int depth)
	{
		var panel = GetCurrentPanelReference(depth);
		if (panel != null)
		{
			return panel.panel;
		}
		return null;
	}

	List<string> _hiddenLayers = new List<string>();
	
	/// <summary>
	/// A layer counts as showing unless SetUIShowing has hidden it.
	/// </summary>
	public bool IsUIShowing()
	{
		return IsUIShowing("GUI");
	}	
	
	public bool IsUIShowing(string layerName)
	{
		return _hiddenLayers.Contains(layerName) == false;
	}	
	
	public void SetUIShowing(bool value)
	{
		SetUIShowing(value, "GUI");
		SetUIShowing(value, "GUI3D");
	}	
	
	/// <summary>
	/// Acts only when the state changes: it records or clears the hidden layer name and enables or
	/// disables that layer's camera when one is found.
	/// </summary>
	public void SetUIShowing(bool value, string layerName)
	{
		if(IsUIShowing(layerName) != value)
		{
			if (value)
			{
				_hiddenLayers.Remove(layerName);
			}
			else
			{
				_hiddenLayers.Add(layerName);
			}
			var camera = GetCamera(layerName);
			if (camera)
			{
				camera.enabled = value;
			}
		}
	}

	/// <summary>
	/// Resolution order: cached root, then the first UIRoot in the scene on that layer, then a
	/// prefab named after the layer plus "Root" (a layer named "GUI" loads "GUIRoot"). Only a
	/// success is cached, so a failure is searched for again on the next call.
	/// </summary>
	public UIRoot GetRoot(int layer)
	{
		if (_roots.ContainsKey(layer))
		{
			return _roots[layer];
		}

		UIRoot root = null;
		UIRoot[] roots = DMGameObject.FindComponents<UIRoot>();
		foreach (UIRoot aRoot in roots)
		{
			if (aRoot.gameObject.layer == layer)
			{
				root = aRoot;
				break;
			}
		}

		// If no root exists, attempt to find prefab
		if (root == null)
		{
			string prefabName = LayerMask.LayerToName(layer) + "Root";
			GameObject rootPrefab = LoadRootPrefab(prefabName);
			if (rootPrefab != null)
			{
				GameObject rootInstance = DMGameObject.Instantiate(rootPrefab);
				root = rootInstance.GetComponent<UIRoot>();
			}
			else
            {
                Debug.LogWarning("Failed to find UI root or prefab: " + prefabName);
            }
		}

		if (root != null)
		{
			_roots[layer] = root;
			return root;
		}
		return null;
	}

    private Camera _camera = null;
	/// <summary>
	/// The GUI layer camera is cached; a null result is looked up again on the next call.
	/// </summary>
	public Camera GetCamera()
	{
		if (_camera == null)
		{
			_camera = GetCamera("GUI");
		}
		return _camera;
	}

	public Camera GetCamera(string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		return GetCamera(layer);
	}
	
	// Note: Not sure exactly how these cameras are selcted yet.
	public Camera GetCamera(int layer)
	{
        Camera cam = null;

        // Find camera with matching layer assigned
        string cameraTag = "HudCamera";
        foreach (var obj in GameObject.FindGameObjectsWithTag(cameraTag))
        {
            if (obj.layer == layer)
            {
                Camera camera = obj.GetComponent<Camera>();
                if (camera != null)
                {
                    cam = camera;
                    break;
                }
            }
        }

        // Find camera with layer in same hierarchy
        if (cam == null)
        {
            // Find corresponding root
            UIRoot root = GetRoot(layer);
            if (root)
            {
                // Find legacy 'interface camera' under root
                cam = root.GetComponentInChildren<Camera>();
            }
        }

		return cam;
	}
    	
    /// <summary>
    /// Maps each side one to one; any other value, such as None or Unanchored3D, falls back to
    /// Center.
    /// </summary>
    private UIAnchor.Side GetAnchorSide(DMUIElementAnchorSide anchorSide)
    {
        switch (anchorSide)
        {
            case DMUIElementAnchorSide.Right: return UIAnchor.Side.Right;			
            case DMUIElementAnchorSide.Left: return UIAnchor.Side.Left;			
            case DMUIElementAnchorSide.Top: return UIAnchor.Side.Top;			
            case DMUIElementAnchorSide.Bottom: return UIAnchor.Side.Bottom;			
            case DMUIElementAnchorSide.TopLeft: return UIAnchor.Side.TopLeft;			
            case DMUIElementAnchorSide.TopRight: return UIAnchor.Side.TopRight;			
            case DMUIElementAnchorSide.BottomLeft: return UIAnchor.Side.BottomLeft;			
            case DMUIElementAnchorSide.BottomRight: return UIAnchor.Side.BottomRight;			
            case DMUIElementAnchorSide.Center: return UIAnchor.Side.Center;			
        }
        return UIAnchor.Side.Center;			
    }
    
    /// <summary>
    /// Reused builder, cleared on each call, for composing anchor cache keys.
    /// </summary>
    StringBuilder _mAnchorKeyName = new StringBuilder(40);    
    /// <summary>
    /// Returns the cached anchor for this layer, side and border mode. Otherwise it reuses a scene
    /// UIAnchor on the layer found by the side name, or creates one as a child of the layer camera.
    /// Both border modes can resolve to the same scene anchor object, because the search ignores
    /// the mode.
    /// </summary>
    public UIAnchor GetAnchor(int layer, DMUIElementAnchorSide anchorSide, bool ignorePlatformBorders)
    {
        _mAnchorKeyName.Length = 0;
        _mAnchorKeyName.AppendFormat("{0}-{1}-{2}", layer, anchorSide
                                     , ignorePlatformBorders?"Unbordered":"Bordered");
        var key = _mAnchorKeyName.ToString();
        DMUIAnchor anchorInfo;
        if (_anchors.TryGetValue(key, out anchorInfo))
        {
            return anchorInfo.anchor;
        }
        
    	UIAnchor anchor = null;
    	UIAnchor[] anchors = DMGameObject.FindComponents<UIAnchor>(anchorSide.ToString());
    	for (int i=0; i<anchors.Length; ++i)
    	{
    		if (anchors[i].gameObject.layer == layer)
    		{
    			anchor = anchors[i];
    			break;
    		}
    	}

		// If no anchor exists, create one
    	if (anchor == null)
    	{
    		// The new anchor object is named after the side, attached under the layer camera,
    		// given that camera as its uiCamera, and given the side converted by GetAnchorSide.
    		Camera camera = GetCamera(layer);
            GameObject anchorObj = new GameObject(anchorSide.ToString());
            DMGameObject.AddChild(camera, anchorObj, true);
            anchor = anchorObj.AddComponent<UIAnchor>(); 
            anchor.uiCamera = camera;
            anchor.side = GetAnchorSide(anchorSide);
    	}

        // Add anchor to store and cache values
        anchorInfo = new DMUIAnchor(anchor, layer, anchorSide, ignorePlatformBorders);
        // The border is applied before caching, so the anchor starts with the current offset
        // unless it ignores platform borders.
        UpdateAnchorBorder(anchorInfo, _border);
        _anchors[key] = anchorInfo;

		// Initialize the anchor in case our position was determined before
		// it is fully initialized (determined on start)
        anchor.InitializeAnchor();

        // Return cached anchor
	    return anchor;
    }

	/// <summary>
	/// The as cast turns any result that is not a GameObject into null, which GetRoot reports as
	/// not found.
	/// </summary>
	public static GameObject LoadRootPrefab(string prefabName)
	{
		var path = UI_PREFAB_PATH + "/Roots/" + prefabName;
		return DMResources.Load(path) as GameObject;
	}

	/// <summary>
	/// The as cast turns any result that is not a GameObject into null, which callers treat as a
	/// missing prefab.
	/// </summary>
	public static GameObject LoadPrefab(string prefabName)
	{
		var path = UI_PREFAB_PATH + "/Elements/" + prefabName;
		return DMResources.Load(path) as GameObject;
	}
	
	/// <summary>
	/// Returns null when no prefab is found under that name.
	/// </summary>
	public GameObject InstantiateElement(string elementName)
	{
		var prefab = LoadPrefab(elementName);
		if (prefab)
		{
			return InstantiateElement(prefab);
		}
		return null;
	}
	
	public GameObject InstantiateElement(GameObject prefab)
	{
		GameObject parent = this.GetParent(prefab);
		return DMGameObject.Instantiate(parent, prefab);
	}

	/// <summary>
	/// Acts only when no reference exists. Hiding without tweens creates the reference, finds or
	/// instantiates its object and marks it initialized as hidden; the object is then deactivated
	/// so it waits unseen.
	/// </summary>
	public void InitReference(string elementName)
	{
		DMUIReference reference = GetReference(elementName, false);
		if (reference == null)
		{
			Hide(elementName, false);
			reference = GetReference(elementName, false);
			if (reference != null && reference.gameObject != null)
			{
				reference.gameObject.SetActive(false);
			}
		}
	}

	public void InitReference(GameObject prefab)
	{
		DMUIReference reference = GetReference(prefab, false);
		if (reference == null)
		{
			Hide(prefab, false);
			reference = GetReference(prefab, false);
			if (reference != null && reference.gameObject != null)
			{
				reference.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// True once any reference exists under the key, even if its object failed to load.
	/// </summary>
	public bool IsReferenceInitialized(string elementName)
	{
		string key = DMUIReference.GetElementKey(elementName);
		if (_references.ContainsKey(key))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private DMUIReference GetReference(string elementName)
	{
		return GetReference(elementName, true);
	}

	/// <summary>
	/// Lookup is by key, but a new reference stores the full name, which its gameObject getter uses
	/// for the scene search and the prefab path.
	/// </summary>
	private DMUIReference GetReference(string elementName, bool create)
	{
		var key = DMUIReference.GetElementKey(elementName);
		if (_references.ContainsKey(key))
		{
			return _references[key];
		}
		
		if (create)
		{
			var newReference = new DMUIReference(elementName);
			_references.Add(key, newReference);
			return newReference;
		}
		
		return null;
	}

    /// <summary>
    /// Reads activeSelf, so an inactive parent is not taken into account; names without a reference
    /// report false.
    /// </summary>
    public bool IsElementEnabled(string elementName)
    {
        var reference = GetReference(elementName, false);
        if (reference != null)
        {
            return reference.gameObject.activeSelf; 
        }
        return false;
    }
    
    public void EnableElement(string elementName, bool bEnable)
    {
		var reference = GetReference(elementName, false);
		if (reference != null)
		{
			reference.gameObject.SetActive(bEnable);
		}        
    }

	private DMUIReference GetReference(GameObject elementPrefab)
	{
		return GetReference(elementPrefab, true);
	}
	
	private DMUIReference GetReference(GameObject elementPrefab, bool create)
	{
		var key = DMUIReference.GetElementKey(elementPrefab);
		if (_references.ContainsKey(key))
		{
			return _references[key];
		}
		
		if (create)
		{
			var newReference = new DMUIReference(elementPrefab);
			_references.Add(key, newReference);
			return newReference;
		}
		
		return null;
	}

	private DMUIReference GetReference(DMUIElement element)
	{
		return GetReference(element, true);
	}

	/// <summary>
	/// Compares each stored reference's element, which resolves the object of every unchecked
	/// reference and may instantiate it. On a miss, the new reference is stored under its own
	/// element key.
	/// </summary>
	private DMUIReference GetReference(DMUIElement element, bool create)
	{
		foreach (var reference in _references.Values)
		{
			if (reference.element == element)
			{
				return reference;
			}
		}

		if (create)
		{
			var newReference = new DMUIReference(element);
			_references.Add(newReference.name, newReference);
			return newReference;
		}
		
		return null;
	}

	public bool IsElementPrefab(GameObject prefab)
	{
		if (prefab.GetComponent<DMUIElement>() != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The reference name is the prefab name plus the current realtimeSinceStartup, so separate
	/// calls make separate references. Reading element then resolves the object, instantiating the
	/// prefab when no scene object matches.
	/// </summary>
	public DMUIElement AddElementPrefab(GameObject prefab)
	{
		var reference = GetReference(prefab.name + "_" + Time.realtimeSinceStartup);
		reference.prefab = prefab;
		return reference.element;
	}

	/// <summary>
	/// These accessors create the reference if needed, so asking for an element by name can load
	/// and instantiate it.
	/// </summary>
	public GameObject GetElementObject(string elementName)
	{
		return GetReference(elementName).gameObject;
	}

	public GameObject GetElementObject(GameObject prefab)
	{
		return GetReference(prefab).gameObject;
	}
	
	public DMUIElement GetElement(string elementName)
	{
		return GetReference(elementName).element;
	}

	public DMUIPanel GetPanel(string elementName)
	{
		return GetReference(elementName).panel;
	}

	public DMUIPanel GetPanel(GameObject prefab)
	{
		return GetReference(prefab).panel;
	}

	Vector2 _border = Vector2.zero;

	/// <summary>
	/// An anchor side of None is changed to Center on the element itself. Unanchored3D parents the
	/// element under the first UIPanel below the GUI3D camera's parent, and every other side uses
	/// the cached anchor for the element's layer. The result is null when nothing fits.
	/// </summary>
	public GameObject GetParent(DMUIElement element)
	{
		if (element.anchorSide == DMUIElementAnchorSide.None)
		{
			Debug.LogWarning("UI Element has anchor side set to None!  Using Center.");
			element.anchorSide = DMUIElementAnchorSide.Center;
		}

		if (element.anchorSide == DMUIElementAnchorSide.Unanchored3D)
		{
			var camera = GetCamera("GUI3D");
			if (camera)
			{
				UIPanel panel = camera.transform.parent.GetComponentInChildren<UIPanel>();
				if (panel)
				{
					return panel.gameObject;
				}
				else
				{
					Debug.LogWarning("Attempting to add 3D GUI element to scene without 3D GUI panel!");
				}
			}
			else
			{
				Debug.LogWarning("Attempting to add 3D GUI element to scene without 3D GUI camera!");
			}
		}
		else if (element.anchorSide != DMUIElementAnchorSide.None)
		{
			UIAnchor anchor = this.GetAnchor(element.gameObject.layer, element.anchorSide, element.ignorePlatformBorders);
			if (anchor != null)
			{
				return anchor.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Objects without a DMUIElement, or whose element yields no parent, go under the screen
	/// object, which is created on first use.
	/// </summary>
	public GameObject GetParent(GameObject obj)
	{
		GameObject parent = null;
		var element = obj.GetComponent<DMUIElement>();
		if (element)
		{
			parent = instance.GetParent(element);
		}
		if (parent == null)
		{
			parent = instance.screen.gameObject;
		}
		return parent;
	}

	#region Managing GUI objects
	
	public void SetVisible(string elementName, bool visible)
	{
		SetVisible(GetElementObject(elementName), visible);
	}

	public void SetVisible(Component component, bool visible)
	{
		SetVisible(component.gameObject, visible);
	}
	
	public void SetVisible(GameObject obj, bool visible)
	{
		obj.SetActive(visible);
	}
	
	public void SetAlpha(string elementName, float alpha)
	{
		SetAlpha(GetElementObject(elementName), alpha);
	}

	public void SetAlpha(Component component, float alpha)
	{
		SetAlpha(component.gameObject, alpha);
	}
	
	/// <summary>
	/// GetComponentsInChildren is called without includeInactive, so widgets on inactive objects
	/// keep their alpha.
	/// </summary>
	public void SetAlpha(GameObject obj, float alpha)
	{
		UIWidget[] widgets = obj.GetComponentsInChildren<UIWidget>();
		foreach (var widget in widgets)
		{
			widget.alpha = alpha;
		}
	}
	
	public void SetMask(string elementName, bool state)
	{
		SetMask(GetElementObject(elementName), state);
	}

	public void SetMask(Component component, bool state)
	{
		SetMask(component.gameObject, state);
	}

	/// <summary>
	/// Masking darkens each widget by 0.7 per colour channel from its remembered default; for
	/// example, white (1, 1, 1, 1) becomes (0.3, 0.3, 0.3, 1), and alpha is kept. Colliders are
	/// disabled while masked, and unmasking restores both.
	/// </summary>
	public void SetMask(GameObject obj, bool state)
	{
		UIWidget[] widgets = obj.GetComponentsInChildren<UIWidget>();
		foreach (var widget in widgets)
		{
			Color color = GetDefaultColor(widget);
			if (state)
			{
				widget.color = new Color(color.r - 0.7f, color.g - 0.7f, color.b - 0.7f, color.a);
			}
			else
			{
				widget.color = color;
			}
		}
		// Disable colliders.
		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
        foreach (var collider in colliders)
        {
			collider.enabled = !state;
        }
	}
	
	/// <summary>
	/// The color is recorded the first time a widget is seen, so masking twice darkens from the
	/// same base instead of stacking.
	/// </summary>
	private Color GetDefaultColor(UIWidget widget)
	{
		if (!_defaultColors.ContainsKey(widget))
		{
			_defaultColors[widget] = widget.color;
		}
		return _defaultColors[widget];
	}

	/// <summary>
	/// No reference is created here, so unknown names report false.
	/// </summary>
	public bool IsShowing(string elementName)
	{
		return IsShowing(GetReference(elementName, false));
	}

	public bool IsShowing(GameObject prefab)
	{
		return IsShowing(GetReference(prefab, false));
	}

	
	private bool IsShowing(DMUIReference reference)
	{
		return reference != null ? reference.showing : false;
	}

	/// <summary>
	/// These getters create the reference, and so may load the element, and return null when it has
	/// no DMUIElement.
	/// </summary>
	public UITweener[] GetShowTweens(string elementName)
	{
		var reference = GetReference(elementName);
		return reference.showTweens;
	}

	public UITweener[] GetHideTweens(string elementName)
	{
		var reference = GetReference(elementName);
		return reference.hideTweens;
	}

	private DMUIElement SetShowing(string elementName, bool value)
	{
		return SetShowing(elementName, value, true);
	}
	
	private DMUIElement SetShowing(string elementName, bool value, bool tween)
	{
		var reference = GetReference(elementName);
		if (reference != null)
		{
			return SetShowing(reference, value, tween);
		}
		return null;
	}
	
	private DMUIElement SetShowing(GameObject prefab, bool value)
	{
		var reference = GetReference(prefab);
		if (reference != null)
		{
			return SetShowing(reference, value);
		}
		return null;
	}

	private DMUIElement SetShowing(GameObject prefab, bool value, bool tween)
	{
		var reference = GetReference(prefab);
		if (reference != null)
		{
			return SetShowing(reference, value, tween);
		}
		return null;
	}

	/// <summary>
	/// Works on the element directly and leaves every reference's initialized and tweened flags
	/// unchanged. Tweens are skipped when playTween is false.
	/// </summary>
	private void SetShowingElement(DMUIElement element, bool value, bool playTween)
	{
		element.showing = value;
		if (value)
		{
			element.ElementShowing();
		}
		else
		{
			element.ElementHiding();
		}
		TransitionElement(element, value, !playTween);
	}

	/// <summary>
	/// Goes through the element's reference so that its flags and panel callbacks are applied.
	/// </summary>
	private DMUIElement SetShowingReference(DMUIElement element, bool value)
	{
		var reference = GetReference(element);
		if (reference != null)
		{
			return SetShowing(reference, value);
		}
		return null;
	}

	private DMUIElement SetShowing(DMUIReference reference, bool value)
	{
		return SetShowing(reference, value, true);
	}

	private DMUIElement SetShowing(DMUIReference reference, bool value, bool playTween)
	{
		return SetShowing(reference, value, playTween, false);
	}

	/// <summary>
	/// The element is updated on first use, or when its showing or tween state differs from value;
	/// the panel callbacks run on every call. skipResetOrForward is inverted into the reset
	/// argument when showing and passed through as forward when hiding. For example, ShowPanel
	/// returning to a stacked panel passes true, so OnPanelShown(false) is called.
	/// </summary>
	private DMUIElement SetShowing(DMUIReference reference, bool value, bool playTween, bool skipResetOrForward)
	{
		if (reference != null && reference.valid)
		{
			if (reference.initialized == false
			|| reference.showing != value
			|| reference.tweened != value)
			{
				if (verbose) Log("SetShowing " + reference.name + " => " + value);
				reference.initialized = true;
				reference.tweened = value;
				if (reference.element)
				{
					SetShowingElement(reference.element, value, playTween);
				}
				else
				{
					Debug.LogWarning("No DMUIElement component found on referenced UI element: " + reference.name);
				}
			}
			if (reference.panel)
			{
				if (value)
				{
					PanelShown(reference.panel, !skipResetOrForward);
				}
				else
				{
					PanelHidden(reference.panel, skipResetOrForward);
				}
			}
			return reference.element;
		}
		return null;
	}

	public DMUIElement Show(string elementName)
	{
		return SetShowing(elementName, true);
	}

	public DMUIElement Show(GameObject elementPrefab)
	{
		return SetShowing(elementPrefab, true);
	}

	public DMUIElement Show(string elementName, bool tween)
	{
		return SetShowing(elementName, true, tween);
	}

	/// <summary>
	/// Bypasses the reference, so no panel callbacks run and no flags are tracked.
	/// </summary>
	public void Show(DMUIElement element)
	{
		SetShowingElement(element, true, true);
	}

	public void ShowReference(DMUIElement element)
	{
		SetShowingReference(element, true);
	}

	public void Hide(string elementName)
	{
		SetShowing(elementName, false);
	}

	public DMUIElement Hide(GameObject elementPrefab)
	{
		return SetShowing(elementPrefab, false);
	}

	public DMUIElement Hide(GameObject elementPrefab, bool tween)
	{
		return SetShowing(elementPrefab, false, tween);
	}

	public void Hide(string elementName, bool tween)
	{
		SetShowing(elementName, false, tween);
	}

	public void Hide(DMUIElement element)
	{
		Hide(element, true);
	}
	
	public void Hide(DMUIElement element, bool playTween)
	{
		SetShowingElement(element, false, playTween);
	}

	public void HideReference(DMUIElement element)
	{
		SetShowingReference(element, false);
	}

	/// <summary>
	/// Reads the state without creating a reference; SetShowing then creates one if needed.
	/// </summary>
	public bool Toggle(string elementName)
	{
		bool visible = !IsShowing(elementName);
		SetShowing(elementName, visible);
		return visible;
	}

	public void PlayTween(string elementName, bool value)
	{
		var reference = GetReference(elementName);
		PlayTween(reference, value);
	}

	public void PlayTween(GameObject prefab, bool value)
	{
		var reference = GetReference(prefab);
		PlayTween(reference, value);
	}

	public void PlayTween(DMUIElement element, bool value)
	{
		var reference = GetReference(element);
		PlayTween(reference, value);
	}
	
	/// <summary>
	/// Only for a showing element whose tween direction differs. For example, PlayTween(name,
	/// false) on a shown element plays its hide tweens while showing stays true.
	/// </summary>
	private void PlayTween(DMUIReference reference, bool value)
	{
		if (reference != null && reference.valid && reference.showing && reference.tweened != value)
		{
			reference.tweened = value;
			TransitionElement(reference.element, value, false);
		}
	}

	/// <summary>
	/// Resets and disables the opposite direction's tweens, then plays this direction's tweens and
	/// has the longest one call ElementTransitioned when it finishes. With no tweens, or when
	/// skipTween is set, ElementTransitioned is called at once.
	/// </summary>
	private void TransitionElement(DMUIElement element, bool value, bool skipTween)
	{
		if (!skipTween)
		{
			//tween out the opposite tween (if they are on same ui object)
			UITweener[] tweens = value ? element.hideTweens : element.showTweens;
			if (tweens != null && tweens.Length > 0)
			{
				foreach (var tween in tweens)
				{
					// Fixes issues with tweens starting off being incomplete
					// (if object is deactivated in middle of tween)
					tween.Reset(false);
					tween.enabled = false;
				}
			}

			tweens = value ? element.showTweens : element.hideTweens;
			if (tweens != null && tweens.Length > 0)
			{
				// Activate the element so our coroutine can run and call
				// determine the tweens to run
				SafeSetActive(element.gameObject, true);
				// Ties keep the earlier tween, since the comparison is strict; durations 0.3, 0.5
				// and 0.5 give the callback to the first 0.5 tween.
				UITweener lastTween = null;
				foreach (var tween in tweens)
				{
					if (lastTween == null || tween.duration > lastTween.duration)
					{
						lastTween = tween;
					}
					tween.Play(value, true);
					tween.Sample(tween.tweenFactor, false);
				}

				if (lastTween)
				{
					lastTween.eventReceiver = element.gameObject;
					lastTween.callWhenFinished = "ElementTransitioned";
				}
				return;
			}
		}
		element.ElementTransitioned();
	}

	/// <summary>
	/// Null entries are logged and skipped. Activating plays each tween forward; deactivating
	/// clears tweenOnStart, optionally resets, then disables the tween.
	/// </summary>
	public static void SetTweensActive(UITweener[] tweens, bool active, bool reset = true)
	{
		if (tweens != null)
		{
			foreach (var tween in tweens)
			{
				if (tween == null)
				{
					Debug.LogError("Attempted to activate a null tween");
				}
				else if (active)
				{
					tween.Play(true, reset);
				}
				else
				{
					// Don't automatically retween when the object is
					// activated.
					tween.tweenOnStart = false;

					// Resetting will update the tween to reflect the
					// initial state.  This will also call enable=false
					if (reset)
					{
						tween.Reset(true);
					}
					tween.enabled = false;
				}
			}
		}
	}


	/// <summary>
	/// Creates the reference if needed; adding the same name twice lists it twice, and each Remove
	/// takes out one entry.
	/// </summary>
	public void AddPanelOccluded(string elementName)
	{
		var reference = GetReference(elementName);
		_panelOccluded.Add(reference);
	}
	
	public void RemovePanelOccluded(string elementName)
	{
		var reference = GetReference(elementName);
		_panelOccluded.Remove(reference);
	}
	
	/// <summary>
	/// Restores only references that HidePanelOccluded hid, clearing their mark.
	/// </summary>
	private void ShowPanelOccluded()
	{
		foreach (var reference in _panelOccluded)
		{
			if (reference.occluded)
			{
				reference.occluded = false;
				SetShowing(reference, true);
			}
		}
	}

	/// <summary>
	/// Runs after a new panel is added to a stack; every registered reference that is showing is
	/// hidden and marked as occluded.
	/// </summary>
	private void HidePanelOccluded()
	{
		foreach (var reference in _panelOccluded)
		{
			if (reference.showing)
			{
				reference.occluded = true;
				SetShowing(reference, false);
			}
		}
	}

	private void PanelShown(DMUIPanel panel, bool reset)
	{
		panel.OnPanelShown(reset);
	}
	
	private void PanelHidden(DMUIPanel panel, bool forward)
	{
		panel.OnPanelHidden(forward);
	}

	public DMUIElement ShowPanel(string elementName)
	{
		return ShowPanel(elementName, false);
	}

	public DMUIElement PushPanel(string elementName)
	{
		return ShowPanel(elementName, true);
	}

	public DMUIElement ShowPanel(string elementName, bool push)
	{
		DMUIReference reference = GetReference(elementName);
		return ShowPanel(reference, push);
	}
	
	public DMUIElement ShowPanel(GameObject prefab)
	{
		return ShowPanel(prefab, false);
	}
	
	public DMUIElement PushPanel(GameObject prefab)
	{
		return ShowPanel(prefab, true);
	}

	public DMUIElement ShowPanel(GameObject prefab, bool push)
	{
		DMUIReference reference = GetReference(prefab);
		return ShowPanel(reference, push);
	}

	public DMUIElement ShowPanel(DMUIPanel panel)
	{
		return ShowPanel(panel, false);
	}
	
	public DMUIElement PushPanel(DMUIPanel panel)
	{
		return ShowPanel(panel, true);
	}
	
	public DMUIElement ShowPanel(DMUIPanel panel, bool push)
	{
		DMUIReference reference = GetReference(panel);
		return ShowPanel(reference, push);
	}

	/// <summary>
	/// First removes all stacks above this panel's depth, hiding their current panels. If the panel
	/// is already in its stack, the entries above it are dropped: for [A, B, C], showing A removes
	/// B and C, hides C and reshows A. Otherwise the old top is hidden and, unless this is a push,
	/// removed: [A, B] becomes [A, D], or [A, B, D] when pushed. The new panel is then shown and
	/// occluded references are hidden.
	/// </summary>
	private DMUIElement ShowPanel(DMUIReference panel, bool push)
	{
		var panelName = panel.name;
		if (verbose) Log((push ? "PushPanel: " : "ShowPanel: ") + panelName);
		if (panel.valid && panel.panel)
		{
			int depth = panel.panel.panelDepth;
			PopPanelToDepth(depth);

			var stack = GetPanelStack(depth);
			if (stack.Contains(panel))
			{
				if (verbose) Log("Popping stack to: " + panelName);
				int index = stack.IndexOf(panel);
				int toRemove = (stack.Count - 1) - index;
				if (toRemove > 0)
				{
					var oldTopPanel = GetCurrentPanelReference(depth);
					stack.RemoveRange(index + 1, toRemove);
					SetShowing(oldTopPanel, false, true, false);
				}
				SetShowing(panel, true, true, true);
			}
			else
			{
				if (verbose) Log("Adding element " + panelName + " to stack at depth " + depth);
				var oldTopPanel = GetCurrentPanelReference(depth);
				if (oldTopPanel != null)
				{
					//not the first item in this stack, so remove if isn't a push
					if (!push)
					{
						stack.Remove(oldTopPanel);
					}
					SetShowing(oldTopPanel, false, true, true);
				}

				stack.Add(panel);
				
				SetShowing(panel, true);
				HidePanelOccluded();
			}
		}
		// When the reference has no DMUIPanel, nothing changes, but its element is still returned.
		return panel.element;
	}

	public void HidePanel(string elementName)
	{
		var panel = GetReference(elementName);
		HidePanel(panel);
	}

	public void HidePanel(GameObject prefab)
	{
		var panel = GetReference(prefab);
		HidePanel(panel);
	}
	
	public void HidePanel(DMUIPanel panel)
	{
		var reference = GetReference(panel);
		HidePanel(reference);
	}

	/// <summary>
	/// The current popup is handed to HidePopup. Otherwise only a showing panel is removed from its
	/// stack, and an emptied stack is deleted. The next current panel is then reshown: from the
	/// same depth, or from the new top depth when the stack emptied. With none left, occluded
	/// references come back.
	/// </summary>
	private void HidePanel(DMUIReference panel)
	{
		if (panel == _currentPopupReference)
		{
			HidePopup();
		}
		else if (panel != null && panel.panel != null
		&& panel.showing)
		{
			if (verbose) Log("HidePanel: " + panel.name);

			int depth = panel.panel.panelDepth;
			var stack = GetPanelStack(depth);
			if (stack != null)
			{
				stack.Remove(panel);
				
				var wasPopped = stack.Count == 0;
				if (wasPopped)
				{
					_panelStack.Remove(depth);
					UpdateTopPanelStackDepth();
				}

				SetShowing(panel, false, true, false);

				var newTopPanel = GetCurrentPanelReference(wasPopped ? _topPanelStackDepth : depth);
				if (newTopPanel != null)
				{
					SetShowing(newTopPanel, true, true, true);
				}
				else
				{
					ShowPanelOccluded();
				}
			}
		}
	}

	/// <summary>
	/// Stacks at 0, 1 and 2 with depth 1 lose only stack 2. The loop runs over the cached array, so
	/// removing stacks inside it is allowed.
	/// </summary>
	public void PopPanelToDepth(int depth)
	{
		var depths = GetPanelStackDepths(false);
		foreach (var panelDepth in depths)
		{
			if (panelDepth > depth)
			{
				var cameFrom = GetCurrentPanelReference(panelDepth);
				if (cameFrom != null)
				{
					SetShowing(cameFrom, false, true, false);
				}
				_panelStack.Remove(panelDepth);
				UpdateTopPanelStackDepth();
			}
		}
	}
	
	/// <summary>
	/// Removes the last entry of the top-depth stack and hides it. It then reshows the current
	/// panel of the possibly new top depth, or restores occluded references when no panel is left.
	/// </summary>
	public void PopPanel()
	{
		var stack = GetTopPanelStack();
		if (stack != null)
		{
			int depth = GetTopPanelStackDepth();
			if(stack.Count > 0)
			{
				if (verbose) Log("PopPanel");
			
				var cameFrom = GetCurrentPanelReference(depth);
				
				stack.RemoveAt(stack.Count-1);

				var wasPopped = stack.Count == 0;
				if (wasPopped)
				{
					_panelStack.Remove(depth);
					UpdateTopPanelStackDepth();
				}

				if (cameFrom != null)
				{
					SetShowing(cameFrom, false, true, false);
				}
				var newTopPanel = GetCurrentTopPanelReference();
				if (newTopPanel != null)
				{
					SetShowing(newTopPanel, true, true, true);
				}
				else
				{
					ShowPanelOccluded();
				}
			}
		}
	}
	
	/// <summary>
	/// Hides each depth's current panel, restores occluded references, then drops every stack and
	/// resets the top depth.
	/// </summary>
	public void HideAllPanels()
	{
		if (verbose) Log("HideAllPanels");

		var depths = GetPanelStackDepths(false);
		foreach (var panelDepth in depths)
		{
			var oldTopPanel = GetCurrentPanelReference(panelDepth);
			if (oldTopPanel != null)
			{
				this.SetShowing(oldTopPanel, false, true, false);
			}
		}
		ShowPanelOccluded();
		_panelStack.Clear();
		UpdateTopPanelStackDepth();
	}
	
	public DMUIPanel TogglePanel(string elementName)
	{
		return TogglePanel(elementName, false);
	}

	public DMUIPanel TogglePanel(string elementName, bool push)
	{
		var panel = GetReference(elementName);
		return TogglePanel(panel, push);
	}

	public DMUIPanel TogglePanel(GameObject prefab)
	{
		return TogglePanel(prefab, false);
	}
	
	public DMUIPanel TogglePanel(GameObject prefab, bool push)
	{
		var panel = GetReference(prefab);
		return TogglePanel(panel, push);
	}
	
	/// <summary>
	/// Shows the panel when it is not showing and returns the result as a DMUIPanel; returns null
	/// after hiding.
	/// </summary>
	private DMUIPanel TogglePanel(DMUIReference panel, bool push)
	{
		var visible = !(IsShowing(panel));
		if (visible)
		{
			return (DMUIPanel)ShowPanel(panel, push);
		}
		else
		{
			HidePanel(panel);
		}
		return null;
	}

	/// <summary>
	/// The single popup shown outside the panel stacks; ShowPopup sets it and HidePopup clears it.
	/// </summary>
	DMUIReference _currentPopupReference;
	
	public GameObject currentPopup
	{
		get
		{
			return _currentPopupReference != null ? _currentPopupReference.gameObject : null;
		}
	}

	public DMUIPanel currentPopupPanel
	{
		get
		{
			return _currentPopupReference != null ? _currentPopupReference.panel : null;
		}
	}
	
	public bool IsPopupShowing
	{
		get
		{
			return currentPopup != null;
		}
	}
	
	public DMUIElement ShowPopup(GameObject prefab)
	{
		var reference = GetReference(prefab);
		if (reference != null)
		{
			return ShowPopup(reference);
		}
		return null;
	}

	public DMUIElement ShowPopup(string elementName)
	{
		var reference = GetReference(elementName);
		if (reference != null)
		{
			return ShowPopup(reference);
		}
		return null;
	}

	/// <summary>
	/// Replacing an open popup hides it without notifying the top panel; otherwise the top panel
	/// receives OnPanelHidden(true). With hideOtherPanels, each depth's current panel object is
	/// deactivated while its flags stay unchanged.
	/// </summary>
	private DMUIElement ShowPopup(DMUIReference reference)
	{
		if (_currentPopupReference != null)
		{
			HidePopup(true);
		}
		else
		{
			var panel = GetCurrentTopPanelReference();
			if (panel != null)
			{
				PanelHidden(panel.panel, true);
			}
		}

		if (reference.panel && reference.panel.hideOtherPanels)
		{
			var depths = GetPanelStackDepths(false);
			foreach (var panelDepth in depths)
			{
				var panelReference = GetCurrentPanelReference(panelDepth);
				if (panelReference != null)
				{
					panelReference.gameObject.SetActive(false);
				}
			}
		}

		UICamera.selectedObject = null;
		_currentPopupReference = reference;
		var element = SetShowing(reference, true);
		return element;
	}
	
	public void HidePopup()
	{
		HidePopup(false);
	}

	/// <summary>
	/// Hides the popup and, for hideOtherPanels, reactivates each depth's current panel object to
	/// match its showing state. Unless a new popup is replacing this one, the top panel then gets
	/// OnPanelShown(false), pairing the earlier OnPanelHidden.
	/// </summary>
	private void HidePopup(bool ignorePrevious)
	{
		if (_currentPopupReference != null)
		{
			SetShowing(_currentPopupReference, false, true, false);
			
			if (_currentPopupReference.panel && _currentPopupReference.panel.hideOtherPanels)
			{
				var depths = GetPanelStackDepths(false);
				foreach (var panelDepth in depths)
				{
					var panelReference = GetCurrentPanelReference(panelDepth);
					if (panelReference != null)
					{
						panelReference.gameObject.SetActive(panelReference.showing);
					}
				}
			}
			_currentPopupReference = null;

			if (ignorePrevious == false)
			{
				var panel = GetCurrentTopPanelReference();
				if (panel != null)
				{
					PanelShown(panel.panel, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Hides the popup when this prefab is the open one and returns null; otherwise shows it.
	/// </summary>
	public DMUIElement TogglePopup(GameObject prefab)
	{
		var reference = GetReference(prefab);
		if (reference != null)
		{
			if (_currentPopupReference == reference)
			{
				HidePopup();
			}
			else
			{
				return ShowPopup(prefab);
			}
		}
		return null;
	}
	#endregion

	#region Death Row 
	// Objects that are deactivated late in update, which is when we can be
	// sure touch data has been cleaned up
	readonly List<GameObject> _deathRow = new List<GameObject>();

	/// <summary>
	/// Activation is immediate, cancels any pending deactivation of the same object and refreshes
	/// every child UIPanel. Deactivation is queued once and applied in LateUpdate.
	/// </summary>
	public void SafeSetActive(GameObject obj, bool active)
	{
		if (active)
		{
			obj.SetActive(true);
			_deathRow.Remove(obj);
			// Refresh any children with panels in case their clipping masks
			// were improperly updated
			var panels = obj.GetComponentsInChildren<UIPanel>();
			foreach (var panel in panels)
			{
				// Regenerate draw call
				panel.Refresh();
			}
		}
		else if (!_deathRow.Contains(obj))
		{
			_deathRow.Add(obj);
		}
	}

	/// <summary>
	/// Objects destroyed since they were queued compare equal to null in Unity and are skipped.
	/// </summary>
	private void UpdateDeathRow()
	{
		foreach (var obj in _deathRow)
		{
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}
		_deathRow.Clear();
	}
    #endregion
	
	#region Managing Sounds
    private AudioListener _audioListener;
	/// <summary>
	/// Uses any AudioListener in the scene; otherwise one is added to the main camera or, failing
	/// that, to any camera. It stays null when there is no camera.
	/// </summary>
	public AudioListener audioListener
	{
		get
		{
			if (_audioListener == null)
			{
				_audioListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
				if (_audioListener == null)
				{
					var camera = Camera.main;
					if (camera == null)
					{
						camera = FindObjectOfType(typeof(Camera)) as Camera;
					}
					if (camera != null)
					{
						_audioListener = camera.gameObject.AddComponent<AudioListener>();
					}
				}
			}
			return _audioListener;
		}
	}
    
    private AudioSource _audioSource;
	/// <summary>
	/// Uses the AudioSource on the listener's object through the audio property, adding one when it
	/// is missing.
	/// </summary>
	public AudioSource audioSource
	{
		get
		{
			if (_audioSource == null && audioListener != null)
			{
				_audioSource = audioListener.audio;
				if (_audioSource == null)
				{
					_audioSource = audioListener.gameObject.AddComponent<AudioSource>();
				}
			}
			return _audioSource;
		}
	}


	public AudioSource Play(AudioClip clip)
	{
		return Play(clip, 1, 1);
	}

	public AudioSource Play(AudioClip clip, float volume)
	{
		return Play(clip, volume, 1);
	}
	
	/// <summary>
	/// A missing clip or a volume at or below 0.01 returns null. The pitch is set on the shared
	/// source before the one-shot plays.
	/// </summary>
	public AudioSource Play(AudioClip clip, float volume, float pitch)
	{
		if (clip != null && volume > 0.01f)
		{
			AudioSource source = this.audioSource;
			if (source != null) { 
				source.pitch = pitch;
				source.PlayOneShot(clip, volume);
				return source;
			}
		}
		return null;
	}

	public AudioSetInstance Play(AudioSet audioSet)
	{
		return Play(audioSet, false);
	}

	/// <summary>
	/// A set without a clip is warned about and not played. A set that is already playing is
	/// skipped unless forceRestart is true, and the sound plays on the listener's object.
	/// </summary>
	public AudioSetInstance Play(AudioSet audioSet, bool forceRestart)
	{
		if (audioSet != null && audioSet.HasClip == false)
		{
			Debug.LogWarning("Missing clip for audioset: " + audioSet.name);
		}

		if (audioSet != null && audioSet.HasClip)
		{
			if (forceRestart || audioSet.IsPlaying == false)
			{
				var instance = audioSet.Play(audioSource.gameObject);
				return instance;
			}
		}
		return null;
	}
	
	public void Stop(AudioSet audioSet)
	{
		if (audioSet != null)
		{
			audioSet.StopAll();
		}
	}

	public void Stop(AudioSetInstance audioSetInstance)
	{
		if (audioSetInstance != null)
		{
			audioSetInstance.Stop();
		}
	}
	#endregion

	/// <summary>
	/// True only in a frame where Enter was pressed, no popup or panel handled it, and UICamera had
	/// a selected object.
	/// </summary>
	public bool enterPressedThisFrame { get; private set; }

	/// <summary>
	/// Update casts 0 to this count minus 1 to InputVirtualButtons, so it relies on the enum values
	/// running from zero without gaps.
	/// </summary>
	int _virtualKeysCount = Enum.GetValues(typeof(InputVirtualButtons)).Length;

	/// <summary>
	/// Buttons held this frame go to the popup when one is open; otherwise each depth's current
	/// panel is tried from the top down, stopping at the first that handles the key and never going
	/// below a catch-all panel. For depths [3, 1, 0] with a catch-all at 1, a key reaches 3 and
	/// then 1, never 0. Input axes are reset at the end whenever a popup is open or a catch-all
	/// panel was found.
	/// </summary>
	void Update()
	{
		// Checking the current InputMap defensively.
		if (InputMap.Instance == null)
		{
			return;
		}

		bool resetInput = _currentPopupReference != null;
		bool enterPressed = InputMap.IsButtonPressed(InputVirtualButtons.Enter);
		bool enterReleased = InputMap.IsButtonReleased(InputVirtualButtons.Enter);
		bool handledEnterClick = false;
		enterPressedThisFrame = false;

		// int.MinValue means no catch-all panel, so the depth check never stops the search.
		int panelWithInputFocusDepth = int.MinValue;
		var panelDepths = GetPanelStackDepths(false);
		foreach (var panelDepth in panelDepths)
		{
			var panelReference = GetCurrentPanelReference(panelDepth);
			var panel = panelReference != null ? panelReference.panel : null;
			if (panel && panel.catchAllInput)
			{
				panelWithInputFocusDepth = panelDepth;
				resetInput = true;
				break;
			}
		}

		// Look for any pressed buttons to propagate to UI
		for (int i=0; i<_virtualKeysCount; ++i)
		{
					var key = (InputVirtualButtons)i;
			if (InputMap.IsButtonDown(key))
			{
					var state = InputMap.GetButtonState(key);
				var isEnterButton = key == InputVirtualButtons.Enter;
				
				if (_currentPopupReference != null)
				{
					var panel = _currentPopupReference.panel;
					if (panel && panel.OnVirtualKey(key, state))
					{
						if (isEnterButton)
						{
							handledEnterClick = true;
						}
					}
				}
				else
				{
					// Check each stack for a handler
					var stackDepths = GetPanelStackDepths(false);
					for (int j=0, jCount=stackDepths.Length; j<jCount; ++j)
					{
						var panelDepth = stackDepths[j];
						if (panelDepth < panelWithInputFocusDepth)
						{
							break;
						}
                		var panelReference = GetCurrentPanelReference(panelDepth);
						var panel = panelReference != null ? panelReference.panel : null;
						if (panel && panel.OnVirtualKey(key, state))
						{
							if (isEnterButton)
							{
								handledEnterClick = true;
							}
							break;
						}
					}
				}
				
			}
		}

		if ((enterPressed || enterReleased))
		{
			// If enter was not handled by a key policy, then propagate to the
			// selected object.
			if (!handledEnterClick && UICamera.selectedObject)
			{
				// Grab the appropriate camera
				var _cam = GetCamera();
				if (_cam != null)
				{
					// Grab the camera controller
					UICamera _uiCam = _cam.GetComponent<UICamera>();
					if (_uiCam)
					{
						// Should we ignore repress until release?
						bool okToClick = true;
						// A press records the selected object on _touch with notification Always.
						// A release is forwarded only for that same object, and only when
						// CancelClick has not set the notification to None.
						if(enterPressed)
						{
							_touch.clickNotification = UICamera.ClickNotification.Always;
							_touch.current = UICamera.selectedObject;
						}
						else if(_touch.clickNotification == UICamera.ClickNotification.None || _touch.current != UICamera.selectedObject)
						{
							// Ignore the release if something else is selected
							okToClick = false;
						}
						
						if(okToClick)
						{
							UICamera.currentTouch = _touch;
							_uiCam.ProcessTouch(enterPressed, enterReleased);
						}
						
						if(enterReleased)
						{
							_touch.current = null;
						}
					}
				}
				enterPressedThisFrame = enterPressed;
			}
		}

		if (resetInput)
		{
			InputMap.ResetInputAxes();
		}
	}

	void LateUpdate()
	{
		UpdateDeathRow();
	}
	
	// A place to put our guaranteed cancelclicks ("Use Exclusively button")
	UICamera.MouseOrTouch _touch = new UICamera.MouseOrTouch();
	/// <summary>
	/// Makes the pending Enter release be ignored when it belongs to selectedObject.
	/// </summary>
	public void CancelClick(GameObject selectedObject)
	{
		if (_touch.current == selectedObject)
		{
			_touch.clickNotification = UICamera.ClickNotification.None;
		}
	}
	
	/// <summary>
	/// Subscribes to the level end so that CleanUp runs at that point.
	/// </summary>
	void Start()
	{
        if (LevelFlow.Instance != null)
        {
		    LevelFlow.Instance.LevelEndEvent += OnLevelComplete;
        }
        Debug.LogWarning("DMUIManager: Start");
	}
    
    /// <summary>
    /// Unsubscribes from the level end, then destroys everything through CleanUp(true) unless the
    /// inherited exiting flag is set.
    /// </summary>
    protected override void OnDestroy() 
    {
        Debug.LogWarning("DMUIManager: Destroy");
        base.OnDestroy();
        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.LevelEndEvent -= OnLevelComplete;
        }
        
		Log("Cleaning up UI Manager resources...");
        // If the application is exiting or the singleton instance is being
        // reset, then don't bother cleaning up anything or we'll just mess
        // some things up in the process.  Nothing should use DMUIManager
        // after it has been destroyed, so ideally it wouldn't really matter.
        if (exiting == false)
        {
        	CleanUp(true);
        }
    }
    
    /// <summary>
    /// Without destroyActive, only references that are not showing, not registered as occluded and
    /// not in any panel stack are removed, and their objects are destroyed with deferred Destroy.
    /// With destroyActive, every reference is destroyed immediately and all caches, the popup and
    /// the screen, camera and audio fields are reset.
    /// </summary>
    public void CleanUp(bool destroyActive = false)
    {
    	var staleRefs = new List<DMUIReference>(_references.Count);
		foreach (var group in _references.Values)
		{
			if (destroyActive || (group.showing == false && !_panelOccluded.Contains(group)
				&& !_panelStack.Values.Any(s => s.Contains(group))))
			{
				staleRefs.Add(group);
			}
		}

		foreach (var staleRef in staleRefs)
		{
			// Removal happens after the scan, so _references is not changed while it is being
			// iterated.
			_references.Remove(DMUIReference.GetElementKey(staleRef.name));
			staleRef.Unload(destroyActive);
		}
		
		if (destroyActive)
		{
			_panelOccluded.Clear();
			_panelStack.Clear();
			
			foreach (var anchorInfo in _anchors.Values)
			{
				anchorInfo.Unload();
			}
			_anchors.Clear();

			_roots.Clear();
			_defaultColors.Clear();
			_deathRow.Clear();

			_currentPopupReference = null;
	
	    	_screen = null;
	    	_camera = null;
	        _audioListener = null;
	        _audioSource = null;
		}
    }
    
    private void OnLevelComplete(object sender, LevelFlowEventArgs e)
    {
		// Destroy unused references like the splash screen
		CleanUp();
    }


    /// <summary>
    /// Created on first use: an inactive template with a Center-anchored DMUIElement and a UIPanel
    /// backs a "Screen" reference that is shown at once but not stored in _references. That
    /// reference first searches the scene for an object named Screen, and otherwise instantiates
    /// the template under the Center anchor of the template's layer.
    /// </summary>
    private DMUIElement _screen;
	public DMUIElement screen
	{
		get 
		{
			if (_screen == null)
			{
				var obj = new GameObject("Screen Prefab");
				obj.SetActive(false);
				var element = obj.AddComponent<DMUIElement>();
				element.anchorSide = DMUIElementAnchorSide.Center;
				obj.AddComponent<UIPanel>();
				var reference = new DMUIReference("Screen");
				reference.prefab = obj;
				_screen = SetShowing(reference, true);
			}
			return _screen;
		}
	}

    /// <summary>
    /// Prints only when verbose is set, with the manager's prefix.
    /// </summary>
    private void Log(string message)
    {
    	if (verbose)
    	{
			DMDebug.Log("[DMUIManager] ", message);
		}
    }
}
