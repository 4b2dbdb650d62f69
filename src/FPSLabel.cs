/*
 * Shows a debug performance readout on its UILabel while the Framerate feature is enabled, and
 * disables the label otherwise. Every updateInterval seconds of real time UpdateFPS recomputes
 * frames per second from the frame count and raises _updateThisFrame, and only on that frame is
 * the label rebuilt from the FPS, RAM and hitch builders plus a GC marker. The marker appears
 * while a generation-2 collection has been counted within the last _recentGCTime seconds.
 */
using UnityEngine;
using System.Text;

[RequireComponent(typeof(UILabel))]
public class FPSLabel : DMUIElement
{
	private const float _hitchLengthThreshold = 35.0f / 1000.0f; // 35 ms / 1000 ms => FPS below 30
	private const int _maxHitches = 5; // never show more than _maxHitches
	private const float _maxHitchAge = 3f; // optionally age out hitches after a number of seconds.
	
	private bool showFPS = true;
	private bool showFrameTime;
	private bool showRAM = true;
	private bool showHitches = true;
	private bool showGC = true;
	private float updateInterval = 0.5f;
	private float _recentGCTime = 1.0f;
	
	private StringBuilder _labelText;
	private StringBuilder _ramText;
	private StringBuilder _hitchText;
	private StringBuilder _fpsText;
	
	private float _lastUpdatedTime;
	private int _lastUpdatedFrame;
	private bool _updateThisFrame;

	private UILabel _label;

	private float _lastHitchUpdatedTime;

	private float _lastGCTime;
	private int _lastGCCount;
	private bool _recentGC;
	
	protected override void Awake()
	{
		base.Awake();

		_label = GetComponent<UILabel>();

		// Capacity equals maximum capacity here, so the builders never grow; appending past the
		// maximum throws.
		_ramText = new StringBuilder(128, 128);
		_fpsText = new StringBuilder(42, 42);
		_hitchText = new StringBuilder(96, 96);
		_labelText = new StringBuilder(256, 256);
	}
	
	private struct HitchInfo
	{
		public float hitchTime;
		public float hitchLength;

		public HitchInfo(float time, float length)
		{
			hitchTime = time;
			hitchLength = length;
		}
	}
	
	void Update()
	{
		if (Configuration.IsEnabled(Configuration.Features.Framerate))
		{
			float currentTime = Time.realtimeSinceStartup;
			
			// UpdateFPS must run first, since UpdateRAM and the rebuild below act only on the
			// frame it flags.
			UpdateFPS(currentTime);
			if (showRAM)
			{
				UpdateRAM();
			}
			if (showHitches)
			{
				UpdateHitch(currentTime);
			}
			if (showGC)
			{
				UpdateGC(currentTime);
			}
			
			if (_updateThisFrame) 
			{
				_label.enabled = true;
				_labelText.Length = 0;
				_labelText.Append(_fpsText);
				
				_labelText.Append(_ramText);
				
				_labelText.Append(_hitchText);
				
				if(_recentGC)
				{
					_labelText.Append("\n- GC -");
				}
				
				_label.text = _labelText.ToString();
			}
			
			
			// Cleared every frame so the text is rebuilt only on interval frames.
			_updateThisFrame = false;
		}
		else
		{
			_label.enabled = false;
		}
	}
	
	private void UpdateGC(float currentTime)
	{
		// CollectionCount(2) counts full collections; any increase stamps the current time.
		int h = System.GC.CollectionCount(2);
		if (h > _lastGCCount)
		{
			_lastGCTime = currentTime;
			_lastGCCount = h;
		}
		
		// Has there been a GC recently?
		_recentGC = (_lastGCTime >= currentTime - _recentGCTime);
	}
	
	private void UpdateHitch(float currentTime)
	{
	}
	
	private void UpdateFPS(float currentTime) 
	{
		float elapsed = currentTime - _lastUpdatedTime;
		// Example: 31 frames over 0.52 s gives 59.6 FPS, and a frame time of 1000*0.52/31 = 16.8
		// ms.
		if (elapsed > updateInterval)
		{
			int frames = Time.frameCount - _lastUpdatedFrame;
			_lastUpdatedTime = currentTime;
			_lastUpdatedFrame = Time.frameCount;
			_updateThisFrame = true;

			_fpsText.Length = 0;
			if (showFPS)
			{
				_fpsText.Append((frames / elapsed).ToString("F1"));
				_fpsText.Append(" FPS");
				_fpsText.Append('\n');
			}
			if (showFrameTime)
			{
				_fpsText.Append((1000f * elapsed / frames).ToString("F1"));
				_fpsText.Append(" ms\n");
			}
		}
	}

	private void UpdateRAM()
	{
		if(_updateThisFrame)
		{
			_ramText.Length = 0;
		}
	}
}
