/*
 * Fills a sprite from 0 to 1 with the procedural level manager's load progress.
 */
using UnityEngine;

[RequireComponent(typeof(UIFilledSprite))]
public class ProceduralLevelProgress : MonoBehaviour {

	private UIFilledSprite _filledSprite;
	private float _storedProgress;

	private ProceduralLevelManager _director;
	private ProceduralLevelManager director
	{
		get
		{
			// Keeps looking up the singleton each frame until it is initialized, then caches it.
			if(_director == null && SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
			{
				_director = SingletonMonoBehaviour<ProceduralLevelManager>.instance;
			}
			return _director;
		}
	}

	// Use this for initialization
	void Awake () {
		_filledSprite = GetComponent<UIFilledSprite>();
		_storedProgress = 0f;
		_filledSprite.fillAmount = 0f;
	}
	
	// Update is called once per frame
	void Update () {
		if(director)
		{
			// Max keeps the bar from ever moving backwards, even if the reported progress drops.
			_storedProgress = Mathf.Max(_storedProgress, director.GetLoadProgress());
		}
		_filledSprite.fillAmount = _storedProgress;
	}

	void OnDestroy()
	{
		_director = null;
	}
}
