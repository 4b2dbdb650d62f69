/*
 * Draws a screen-edge damage overlay for the object tagged "Player": Awake builds a pool of up to
 * maxSprites inactive sprites, and each damage event activates idle ones near the screen edge
 * facing the hit. The direction from the player's aim target to the damage position picks the edge
 * and where along it sprites cluster, while the fraction of max health lost sets how many appear
 * and how large they are. Update separately pulses a background alpha once health falls to
 * backgroundMinDamageRatio or below, with overrideDamageRatio forcing the health value. The panel
 * destroys itself when no Health is found.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamagePanel : DMUIPanel
{
	public UISprite background;
	public Transform spriteAnchor;
	public GameObject[] spritePrefabs;
	[Range(0.0f, 1.0f)]
	public float overrideDamageRatio;
	
	private Health _health;
	private PlayerController _player;
	private Camera _camera;

	private Camera GetCamera()
	{
		if (_camera == null)
		{
			// Found lazily among the parents and cached; with no camera, SetSpriteEnabled leaves
			// sprites at the world origin.
			_camera = NGUITools.FindInParents<Camera>(gameObject);
		}
		return _camera;
	}

	public int maxSprites			= 100;
	public float minSpriteTime		= 0.5f;
	public float maxSpriteTime		= 2.0f;
	public float fadeRate			= 0.5f;

	public float backgroundMinDamageRatio	= 0.6f;
	public float backgroundMaxAlpha			= 0.5f;
	public float backgroundPulseRate		= 1.0f;

	private List<TimedElement> _elements	= new List<TimedElement>();
	private List<UISprite> _sprites			= new List<UISprite>();

	protected override void Awake()
	{
		base.Awake();
		
		background.alpha = 0.0f;

		GameObject player = GameObject.FindGameObjectWithTag("Player");
		_player = player != null ? player.GetComponent<PlayerController>() : null;
		if(_player != null)
		{
			_health = _player.GetComponent<Health>();
		}

		if(_health == null)
		{
			Debug.LogError("No Health component found on a PlayerController in scene!  Destroying DamagePanel!");
			Destroy(gameObject);
			return;
		}

		// Pooled sprites start inactive; instances lacking a TimedElement are destroyed, so the
		// pool can hold fewer than maxSprites while _elements and _sprites stay index-aligned.
		for(int i = 0; i < maxSprites; i++)
		{
			GameObject prefab			= spritePrefabs[Random.Range(0, spritePrefabs.Length)];
			GameObject elem				= Instantiate(prefab) as GameObject;
			elem.name = "Sprite " + (i+1);
			spriteAnchor.AddChild(elem);
			TimedElement timer			= elem.GetComponent<TimedElement>();
			if(timer)
			{
				timer.duration			= Random.Range(minSpriteTime, maxSpriteTime);
				_elements.Add(timer);

				UISprite sprite			= elem.GetComponent<UISprite>();
				_sprites.Add(sprite);

				elem.SetActive(false);
			}
			else
			{
				Destroy(elem);
			}
		}
	}

	/// <summary>
	/// Subscribes only while enabled, and OnDisable unsubscribes, so a disabled panel receives no
	/// damage events.
	/// </summary>
	void OnEnable()
	{
		if(_health)
		{
			_health.DamageEvent += OnDamaged;
		}
	}

	void OnDisable()
	{
		if(_health)
		{
			_health.DamageEvent -= OnDamaged;
		}
	}

	void OnDamaged(object sender, Health.DamageEventArgs e)
	{
		if(_health)
		{
			var amount = e.Amount;
			var dir = (e.Position - Character.GetAimTarget(_health.gameObject)).normalized;

			// Fraction of max health lost in this hit.
			float oops		= amount / _health.MaxHealth;

			int side		= -1;
			float impactPoint = 0.0f;
	
			// Side codes are 0 top, 1 bottom, 2 left, 3 right, as in SetSpriteEnabled; example:
			// dir (-0.8, 0.2) is horizontal and negative, giving side 2 with impactPoint
			// 0.5*0.2+0.5 = 0.6, while a near-zero direction leaves side -1.
			if(dir.sqrMagnitude > 0.01f)
			{
				bool horiz		= Mathf.Abs(dir.x) > Mathf.Abs(dir.y);
				bool neg		= horiz ? (dir.x < 0.0f) : (dir.y < 0.0f);
				side			= horiz ? (neg ? 2 : 3) : (neg ? 1 : 0);
				impactPoint = 0.5f * (horiz ?  dir.y : dir.x) + 0.5f;
			}

			// Example: a hit of 20% of max health with maxSprites 100 gives RoundToInt(0.3*100) =
			// 30 sprites, each scaled (0.3+0.2)*2.6 = 1.3.
			float roundAmt	= 0.1f + oops;
			int numSprites	= Mathf.RoundToInt(roundAmt * maxSprites);
			// Only inactive sprites are reused, so if too few are idle, fewer than numSprites
			// appear.
			for(int i = numSprites, j = 0; j < _sprites.Count && i > 0; j++)
			{
				if(!_sprites[j].gameObject.activeSelf)
				{
					float distance	= 0.0f;
					float offset	= 0.0f;
					int slice		= -1;

					// In cover or with no clear direction, sprites go to random edges with a
					// tighter spread around impactPoint and a small minimum inset.
					if(side >= 0 && !_player.IsInCover)
					{
						slice		= side;

						float sign	= Random.value * 2.0f - 1.0f;
						offset		= impactPoint + sign * 0.33f;
						distance	= Random.Range(0.00f, 0.15f);
					}
					else
					{
						slice		= Random.Range(0, 4);

						float sign	= Random.value * 2.0f - 1.0f;
						offset		= impactPoint + sign * 0.25f;
						distance	= Random.Range(0.02f, 0.15f);
					}

					float scale 	= (0.30f + oops)*2.60f;

					SetSpriteEnabled(j, slice, offset, distance, scale);
					i--;
				}
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		if(_health != null)
		{
			float healthPct		= _health.CurrentHealth / _health.MaxHealth;

			if(overrideDamageRatio > 0.0f)
			{
				healthPct = 1.0f - overrideDamageRatio;
			}

			healthPct			= Mathf.Clamp01(healthPct);

			float alpha			= 0.0f;
			// At or below the threshold alpha follows a sine wave of backgroundPulseRate cycles
			// per second; above it alpha stays 0.
			if(healthPct <= backgroundMinDamageRatio)
			{
				float wave		= Mathf.Sin(Time.time * backgroundPulseRate * Mathf.PI * 2.0f);
				alpha			= wave * backgroundMaxAlpha;
				if(alpha <= 0.001f)		alpha = 0.002f;	//to avoid showing panel when background is invisible
			}
			background.alpha	= alpha;
		}
	}

	void SetSpriteEnabled(int index, int side, float offset, float distance, float scale)
	{
		TimedElement elem	= _elements[index];
		UISprite sprite		= _sprites[index];

		Vector3 pos			= new Vector3();
		var camera			= GetCamera();
		if(camera != null)
		{
			switch(side)
			{
			case 0:
				pos			= GetCamera().ViewportToWorldPoint(new Vector3(offset, 1.0f - distance, 0.0f));
				break;
			case 1:
				pos			= GetCamera().ViewportToWorldPoint(new Vector3(offset, distance, 0.0f));
				break;
			case 2:
				pos			= GetCamera().ViewportToWorldPoint(new Vector3(distance, offset, 0.0f));
				break;
			case 3:
				pos			= GetCamera().ViewportToWorldPoint(new Vector3(1.0f - distance, offset, 0.0f));
				break;
			}
		}

		sprite.transform.position		= pos;
		// Drawn one depth above the background.
		sprite.depth					= background.depth + 1;
		sprite.MakePixelPerfect();
		sprite.transform.localScale		*= scale;
		sprite.transform.localRotation	= Quaternion.Euler(0, 0, Random.Range(0, 360));

		// Make it transparent.
		var rand = Random.Range(0.25f, 1.0f);
		sprite.color					= new Color(rand, rand, rand, 0.5f);

		// Activate the element.
		SingletonMonoBehaviour<DMUIManager>.instance.Show(elem);
	}
}
