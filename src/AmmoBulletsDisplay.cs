/*
 * Draws an ammo clip as a row of pooled bullet widgets placed inside the box given by
 * SizeReference's local position and scale. SetValues rebuilds the row when the clip size changes,
 * then colors filled bullets with ColorBullet and spent ones with an empty color that switches
 * while SetLowAmmo is on. All widgets are created once in Awake, so clip sizes above PreloadCount
 * are clamped to it.
 */
using UnityEngine;

public class AmmoBulletsDisplay : MonoBehaviour
{
	public int PreloadCount = 40;
	public GameObject BulletSprite;
	public GameObject SizeReference;
	
	public Color ColorBullet;
	public Color ColorBulletEmpty;
	public Color ColorBulletEmptyLowAmmo;
	UIWidget[] mBullets;
	AmmoAnimation[] mLowAmmoTweeners;
	int mActiveCount;
	int mClipCount = -1;
	bool mLowAmmo;
	
	/// <summary>
	/// SizeReference's localPosition gives where the first bullet sits; its localScale gives the
	/// total row width and each bullet's height.
	/// </summary>
	float OffsetX
	{
		get { return SizeReference.transform.localPosition.x; }
	}
	
	float OffsetY
	{
		get { return SizeReference.transform.localPosition.y; }
	}
	
	float Width
	{
		get 
		{ 
			return SizeReference.transform.localScale.x;
		}
	}
	
	float Height
	{
		get 
		{ 
			return SizeReference.transform.localScale.y;
		}
	}
	
	void Awake()
	{
		// Builds PreloadCount hidden instances once; the later loops read both the UIWidget and
		// the AmmoAnimation of each one.
		mBullets = new UIWidget[PreloadCount];
		mLowAmmoTweeners = new AmmoAnimation[PreloadCount];
		for (int i = 0; i < PreloadCount; i++)
		{
			GameObject child = NGUITools.AddChild(gameObject, BulletSprite);
			child.SetActive(false);
			mBullets[i] = child.GetComponent<UIWidget>();
			mLowAmmoTweeners[i] = child.GetComponent<AmmoAnimation>();

		}
	}
	
	public void SetBulletsCount(int bulletsCount)
	{
        if (bulletsCount > mBullets.Length && bulletsCount != int.MaxValue)
        {
            Debug.LogError("[AmmomBulletsDisplay] Max mBullets >= Preloaded mBullets\nAsk Morgan about this!");
        }

        DisableAllBullets();

		float sep, w;
        // int.MaxValue means an unlimited clip. PreloadCount bullets are shown with no gap, together
        // spanning Width.
        if (bulletsCount == int.MaxValue)
        {
            bulletsCount = Mathf.Clamp(bulletsCount, 0, PreloadCount);
            sep = 0;
            w = Width / bulletsCount;
        }
        else
        {
            // The gap shrinks as the clip grows and is dropped below 2 units; with Width 200, 10
            // bullets get sep 4 and w 16.4, while 30 bullets get sep 0 and w about 6.67.
            bulletsCount = Mathf.Clamp(bulletsCount, 0, PreloadCount);
            sep = 40f / bulletsCount;
            if (sep < 2) sep = 0;
            w = ((Width - ((bulletsCount - 1) * sep)) / bulletsCount);
        }

		for (int i = 0; i < bulletsCount; i++)
		{
			mBullets[i].gameObject.SetActive(true);
			
			Vector3 scale = mBullets[i].transform.localScale;
			scale.x = w;
			scale.y = Height;
			mBullets[i].transform.localScale = scale;
			
			Vector3 offset = mBullets[i].transform.localPosition;
			// Each bullet starts one width plus one gap after the previous one.
			offset.x = OffsetX + i * w + i * sep;
			offset.y = OffsetY;
			mBullets[i].transform.localPosition = offset;
		}
		
		mClipCount = mActiveCount = bulletsCount;

		StopAllTweens();
		UpdateActiveCount();
	}
  
    public void SetValues(int current, int max) 
    {
        if (max != mClipCount)
        {
            SetBulletsCount(max);
        }

        // For unlimited clips current is ignored and every shown bullet stays filled.
        if (max != int.MaxValue)
        {
            mActiveCount = Mathf.Clamp(current, 0, mClipCount);
            UpdateActiveCount();
        }
    }
 
	public void SetLowAmmo(bool state)
	{
		if (mLowAmmo != state)
		{
			mLowAmmo = state;
			UpdateActiveCount();
		}		
	}
	
	void DisableAllBullets()
	{
		for (int i = 0; i < mBullets.Length; i++)
		{
			mBullets[i].gameObject.SetActive(false);
		}
	}
  
    void UpdateActiveCount()
    {
        // Only the first mClipCount widgets are recolored; indices below mActiveCount read as
        // filled.
        for (int i = 0; i < mClipCount; i++)
        {
            if (i < mActiveCount )
            {
                mBullets[i].color = this.ColorBullet;
            }
            else
            {
                mBullets[i].color = mLowAmmo ? 
			    	ColorBulletEmptyLowAmmo : ColorBulletEmpty;
            }
        }
    }
	
	void StopAllTweens()
	{
		for (int i = 0; i < mLowAmmoTweeners.Length; i++)
		{
			AmmoAnimation tween = mLowAmmoTweeners[i];
			tween.Active = false;
		}
	}
}
