/*
 * Points an arrow toward target and fades it by how far target lies from the screen centre and
 * from the camera. UpdateVisibility computes an alpha at most once per frame and calls Show or
 * Hide through DMUIManager; LateUpdate refreshes it and turns the arrow. At level start the
 * player's stealth-kill state is cached and the indicator is forced inactive. Dispose destroys the
 * object at once if it is hidden, and otherwise after ElementHidden runs.
 */
using System;
using UnityEngine;

public class SpatialIndicator : DMUISpatial
{
	public GameObject arrow;
	public Vector3 detectionBounds = new Vector3(17.0f, 3.0f, 20.0f);
	public float viewportFadeBorder = 0.90f;
	public bool requireBeingInSameAssembly = true;

	public PlayerController player
	{
		get
		{
			if(_player == null)
			{
				GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
				_player = playerObj != null ? playerObj.GetComponent<PlayerController>() : null;
			}
			return _player;
		}
	}

	public void Hide()
	{
		if(showing && !_hiding)
		{
			// _hiding stops repeated hide requests while one is under way; Show clears it.
			_hiding = true;
			if(SingletonMonoBehaviour<DMUIManager>.instance)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Hide(this);
			}
		}
	}

	public void Dispose()
	{
		_disposing = true;
		if(!showing)
		{
			Destroy(gameObject);
			return;
		}
		Hide();
	}

	public void Show()
	{
		_hiding = false;
		if(!showing)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Show(this);
		}
		// UpdateVisibility may call Show again, but its per-frame check returns at once, so this
		// does not recurse.
		UpdateVisibility();
	}

	protected override void Awake()
	{
		base.Awake();
		_panel = GetComponent<UIPanel>();
		// The arrow's starting local x becomes the radius at which LateUpdate places it around the
		// centre.
		_arrowRadius = arrow.transform.localPosition.x;
	}

	protected override void Start()
	{
		base.Start();
		LevelFlow.Instance.RegisterStartEvent(OnLevelStarted);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if(LevelFlow.Instance != null)
    	{
    		LevelFlow.Instance.DeRegisterStartEvent(OnLevelStarted);
		}
	}

	private void OnLevelStarted(System.Object sender, LevelFlowEventArgs e)
	{
		Character state = (player != null ? player.GetComponent<Character>() : null);
		if(state)
		{
			_stealthState = state.State<CSStealthKill>();
		}
		showing = false; // Force a redraw
   		gameObject.SetActive(false);
	}

	private UIPanel _panel;
	private bool _hiding;
	private bool _disposing;
	private float _arrowRadius;
	private CSStealthKill _stealthState;
	private float _lastSightDistance;
	private Vector3 _lastViewportPosition;
	private int _visibilityUpdatedAt;
	PlayerController _player;

	private void ShowElement(GameObject obj, DMUIElement element)
	{
		if(element)
   		{
   			if(!element.showing)
   			{
   				SingletonMonoBehaviour<DMUIManager>.instance.Show(element);
   			}
   		}
   		else if(obj)
   		{
   			if(!obj.activeSelf)
   			{
				obj.SetActive(true);
				
				// Have to do this because UI elements are out of this local hierarchy
		   		UITweener[] tweens = obj.GetComponentsInChildren<UITweener>();
				foreach(var t in tweens)
					t.Play(true, true);
   			}
   		}
	}

	private void HideElement(GameObject obj, DMUIElement element)
	{
		if(element)
   		{
   			if(element.showing)
   			{
   				SingletonMonoBehaviour<DMUIManager>.instance.Hide(element);
   			}
   		}
   		else if(obj)
   		{
   			if(obj.activeSelf)
   			{
				obj.SetActive(false);
   			}
   		}
	}

	protected override void ElementHidden()
	{
		base.ElementHidden();
		if(_disposing)
		{
			// A Dispose made while showing destroys only after the hide has finished, here rather
			// than at once.
			Destroy(gameObject);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if(target)
		{
			UpdateVisibility();
			
			if(showing)
			{
				Vector2 to = target.position;
				Vector2 from = transform.position;
				Vector2 direction = to - from;
				// The arrow sits _arrowRadius along the 2D direction to target and is rotated by
				// its planar angle from Vector2.right.
				arrow.transform.localPosition = direction.normalized * _arrowRadius;

				float angle = DMVector3.PlanarAngle(Vector2.right, direction);
				arrow.transform.localRotation = Quaternion.Euler(0,0,angle);
			}
		}
	}

	public void UpdateVisibility()
	{
		if(target)
		{
			// Runs once per frame; later calls in the same frame keep the earlier result.
			if(player && _visibilityUpdatedAt != Time.frameCount)
			{
				_visibilityUpdatedAt = Time.frameCount;
				_lastSightDistance = GetSightDistance();
				_lastViewportPosition = GetViewportPosition();

				float alpha = 0.0f;
				float alphaMax = 1.0f;

				bool insideStealthKill = (_stealthState != null && _stealthState.IsActive());
				// Eligible only when the player shares a level assembly with target (or that check
				// is off or the manager is uninitialized), no stealth kill is active and no
				// cutscene plays.
				bool showingEligible = 
					(!SingletonMonoBehaviour<ProceduralLevelManager>.initialized || !requireBeingInSameAssembly || SingletonMonoBehaviour<ProceduralLevelManager>.instance.IsPlayerInAssemblyWith(target.gameObject)) &&
					!insideStealthKill &&
					LevelCutscene.ActiveCutscene == null;

				if(showingEligible)
				{
					// The larger absolute viewport coordinate, each from -1 to 1, measures
					// distance from the screen centre; 1 is the screen edge.
					float maxExtent = Mathf.Max(Mathf.Abs(_lastViewportPosition.x), Mathf.Abs(_lastViewportPosition.y));

					if(maxExtent < viewportFadeBorder)
					{
						alpha = alphaMax;
					}
					else
					{
						// Past the border the alpha comes from sight distance; a distance of 1 or
						// more leaves 0, which hides the indicator once it is off-screen.
						if(_lastSightDistance < 1)
						{
							alpha = Mathf.Clamp01((1.0f - _lastSightDistance) * 2.0f);
						}

						if(maxExtent < 1.0f)
						{
							// Example: extent 0.95 and sight distance 0.8 give a distance alpha of
							// 0.4 and t 0.75, so alpha = 1 + (0.4 - 1) * 0.75 = 0.55.
							alpha = Mathf.Lerp(alphaMax, alpha, (maxExtent - 0.80f) / 0.20f);
						}
					}
				}

				if(alpha > 0.001f)
				{
					Show();
					_panel.alpha = alpha;
				}
				else
				{
					Hide();
				}
			}
		}
		else
		{
			Hide();
		}
	}

	private float GetSightDistance()
	{
		Vector3 refPos = Vector3.zero;

		if(player != null)
		{
			refPos = CameraManager.LiveCamera.transform.position;
			refPos.z = 0;
		}

		Vector3 targPos = Vector3.zero;

		if(target)
		{
			targPos = target.position;
		}
		
		Vector3 relativePos = targPos - refPos;

		// Each axis is divided by detectionBounds and the largest is taken: with the default
		// bounds, an offset of (8.5, 1, 0) gives max(0.5, 0.33, 0) = 0.5.
		Vector3 scaledRelativePos = new Vector3(
			Mathf.Abs(relativePos.x) / detectionBounds.x,
			Mathf.Abs(relativePos.y) / detectionBounds.y,
			Mathf.Abs(relativePos.z) / detectionBounds.z);

		return Mathf.Max(scaledRelativePos.x, scaledRelativePos.y, scaledRelativePos.z);
	}

	private Vector3 GetViewportPosition()
	{
		if(camera3d)
		{
			Vector3 screenPos = camera3d.camera.WorldToViewportPoint(target.position);
			// Maps viewport 0..1 to -1..1 so the screen centre is 0; with no camera3d the target
			// counts as centred.
			screenPos = screenPos * 2 - Vector3.one;
			return screenPos;
		}

		return Vector3.zero;
	}
}
