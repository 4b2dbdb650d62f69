/*
 * Drives a targeting reticule each LateUpdate by sampling three tween sets. Distance tweens follow
 * camera distance, acquire tweens follow how long the target has been held, and blind-motion
 * tweens follow a visibility value that rises while the reticule moves on screen in blind mode.
 * Awake gathers tweens from the sight and blind roots when none are assigned and records the
 * resting positions of four corner sprites. OffsetReticuleBy pushes those corners away from rest,
 * and Update eases them back each frame. Callers feed state through SetOnTarget, SetAccuracy,
 * SetBlind, SetReticule and SetBlindVisibility.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("Welvidex/Player/Target Reticule")]
public class TargetReticule : DMUISpatial
{
    /// <summary>
    /// Lerp factor per second for easing the corners home; at 60 fps each frame closes 10 * 1/60 ≈
    /// 0.17 of the remaining gap.
    /// </summary>
    private const float CORNER_SPR_REPOSITIONING_SPEED = 10f;

    public GameObject sightRoot;
    public GameObject blindRoot;
    public UITweener[] distanceTweens;
    public UITweener[] acquireTweens;
    public UITweener[] blindMotionTweens; // tweens that need to move based on where we're looking

    /// <summary>
    /// Seconds of continuous on-target time for acquiredPercent to reach 1; with 1 second, 0.5 s on
    /// target gives 0.5.
    /// </summary>
    public float acquireTime = 1f;

    /// <summary>
    /// Camera distances mapped to 0 and 1 when distance tweens are sampled in LateUpdate;
    /// maxCameraDistance must exceed minCameraDistance for that mapping to run from 0 up to 1.
    /// </summary>
    public float minCameraDistance;
    public float maxCameraDistance = 1000f;
    /// <summary>
    /// Per-second rates at which _blindVisibility rises while the reticule moves more than one unit
    /// of screen position per frame, and falls otherwise; LateUpdate multiplies both by a speedup.
    /// </summary>
    public float blindFadeInSpeed = 2f;
    public float blindFadeOutSpeed = 3f;

    private bool _onTarget; // used when showing the reticule
    private float _accuracy; // [0-1] visual accuracy of the player - may be different than player accuracy
    /// <summary>
    /// Time.time when _onTarget last went from false to true; acquiredTime is measured from it.
    /// </summary>
    private float _acquiredAt;
    /// <summary>
    /// Current blind-motion tween sample, kept in [0,1] by LateUpdate.
    /// </summary>
    private float _blindVisibility;
    /// <summary>
    /// screenPosition seen by the previous LateUpdate, used to measure per-frame movement while
    /// blind.
    /// </summary>
    private Vector3 _lastPosition;

    //-- corner sprites for repositioning
    private UISprite bottomLeftSprite;
    private UISprite bottomRightSprite;
    private UISprite topLeftSprite;
    private UISprite topRightSprite;
    /// <summary>
    /// Rest positions recorded in Awake; Update eases the corners back to these, and
    /// OffsetReticuleBy offsets from them rather than from the current positions.
    /// </summary>
    private Vector3 defaultBottomLeftPosition;
    private Vector3 defaultBottomRightPosition;
    private Vector3 defaultTopLeftPosition;
    private Vector3 defaultTopRightPosition;
    //-- end

    public float acquiredTime
    {
        get
        {
            // Zero while off target, so acquiredPercent drops to 0 the moment the target is lost.
            return _onTarget ? Time.time - _acquiredAt : 0f;
        }
    }

    public float acquiredPercent
    {
        get
        {
            // With acquireTime 1, 0.25 s on target gives 0.25; after 2 s the clamp holds the
            // result at 1.
            return Mathf.Clamp01( acquiredTime / acquireTime );
        }
    }

    public bool blind { get; protected set; }

    protected override void Awake()
    {
        base.Awake();

        // automatically fetch sight tweens if none were defined
        // - crazy things happen if the distance tweens aren't pulled out of the overall acquire tweens
        // beware: this code has the side affect of removing the distance tweens from the acquire tweens
        //          if the distance tweens are listed
        if (acquireTweens == null || acquireTweens.Length == 0)
        {
            // get the tweens from the sight
            acquireTweens = sightRoot.GetComponentsInChildren<UITweener>();

            // take out the DistanceTweens
            if (distanceTweens != null && distanceTweens.Length > 0 && acquireTweens.Length > 0)
            {
                // create a temporary list of the tweens
                List<UITweener> tempList = new List<UITweener>(acquireTweens);

                // run through the distance tweens to see if they are on the list and remove
                foreach (UITweener tween in acquireTweens)
                {
                    // Each sight tween also listed in distanceTweens is dropped, so the two sets
                    // are sampled separately: distance tweens by camera distance, the rest by
                    // acquiredPercent.
                    if (Array.IndexOf(distanceTweens, tween) >= 0)
                    {
                        // found a tween, remove it
                        tempList.Remove(tween);
                    }
                }

                // trim it down now
                acquireTweens = tempList.ToArray();
            }
        }

        // blind tweens
        if (blindMotionTweens == null || blindMotionTweens.Length == 0)
        {
            // blindRoot must be assigned, since it is used here and at SetActive below without a
            // null check.
            blindMotionTweens = blindRoot.GetComponentsInChildren<UITweener>();
        }

        // Starting at 0 means the SetBlind call below samples the blind tweens at their 0 state
        // before the first frame; _lastPosition is seeded so the first movement is measured from
        // the real position.
        _blindVisibility = 0f;
        _lastPosition = screenPosition;

        SetBlind(true);
        SetReticule(true);

        blindRoot.SetActive(true);

        //-- corner sprites for repositioning
        if (sightRoot != null)
        {
            // Each corner is a named child of sightRoot whose first child carries the UISprite;
            // any missing piece leaves the field null.
            bottomLeftSprite = FindSprite(sightRoot, "Bottom Left");
            bottomRightSprite = FindSprite(sightRoot, "Bottom Right");
            topLeftSprite = FindSprite(sightRoot, "Top Left");
            topRightSprite = FindSprite(sightRoot, "Top Right");
        }

        // Only bottomLeftSprite is checked, here and in Update and OffsetReticuleBy, so the code
        // relies on all four corners being found together.
        if (bottomLeftSprite != null)
        {
            defaultBottomLeftPosition = bottomLeftSprite.transform.localPosition;
            defaultBottomRightPosition = bottomRightSprite.transform.localPosition;
            defaultTopLeftPosition = topLeftSprite.transform.localPosition;
            defaultTopRightPosition = topRightSprite.transform.localPosition;
        }
        //-- end
    }

    void Update()
    {
        //-- update corner sprites position.
        if (bottomLeftSprite != null)
        {
            // Within 0.01 of rest the corner snaps exactly, so the != test stops the easing once
            // it has settled. Farther out it closes CORNER_SPR_REPOSITIONING_SPEED * deltaTime of
            // the gap: a 10-unit offset shrinks to about 1.6 after ten frames at 60 fps. Below 10
            // fps the factor exceeds 1 and Vector3.Lerp clamps it, so the corner jumps straight
            // home.
            if (bottomLeftSprite.transform.localPosition != defaultBottomLeftPosition)
            {
                if (Vector3.Distance(bottomLeftSprite.transform.localPosition, defaultBottomLeftPosition) < 0.01f)
                {
                    bottomLeftSprite.transform.localPosition = defaultBottomLeftPosition;
                }
                else
                {
                    bottomLeftSprite.transform.localPosition = Vector3.Lerp(bottomLeftSprite.transform.localPosition, defaultBottomLeftPosition, CORNER_SPR_REPOSITIONING_SPEED * Time.deltaTime);
                }
            }

            // Same easing for the bottom-right corner.
            if (bottomRightSprite.transform.localPosition != defaultBottomRightPosition)
            {
                if (Vector3.Distance(bottomRightSprite.transform.localPosition, defaultBottomRightPosition) < 0.01f)
                {
                    bottomRightSprite.transform.localPosition = defaultBottomRightPosition;
                }
                else
                {
                    bottomRightSprite.transform.localPosition = Vector3.Lerp(bottomRightSprite.transform.localPosition, defaultBottomRightPosition, CORNER_SPR_REPOSITIONING_SPEED * Time.deltaTime);
                }
            }

            // Same easing for the top-left corner.
            if (topLeftSprite.transform.localPosition != defaultTopLeftPosition)
            {
                if (Vector3.Distance(topLeftSprite.transform.localPosition, defaultTopLeftPosition) < 0.01f)
                {
                    topLeftSprite.transform.localPosition = defaultTopLeftPosition;
                }
                else
                {
                    topLeftSprite.transform.localPosition = Vector3.Lerp(topLeftSprite.transform.localPosition, defaultTopLeftPosition, CORNER_SPR_REPOSITIONING_SPEED * Time.deltaTime);
                }
            }

            // Same easing for the top-right corner.
            if (topRightSprite.transform.localPosition != defaultTopRightPosition)
            {
                if (Vector3.Distance(topRightSprite.transform.localPosition, defaultTopRightPosition) < 0.01f)
                {
                    topRightSprite.transform.localPosition = defaultTopRightPosition;
                }
                else
                {
                    topRightSprite.transform.localPosition = Vector3.Lerp(topRightSprite.transform.localPosition, defaultTopRightPosition, CORNER_SPR_REPOSITIONING_SPEED * Time.deltaTime);
                }
            }
        }
        //-- end
    }

    //-- corner sprites for repositioning
    public void OffsetReticuleBy(float offset)
    {
        // reposition corner sprites
        if (bottomLeftSprite == null) return;

        // Every corner moves by the same vector (-offset, +offset) from its rest position; with
        // offset 5, each shifts 5 left and 5 up, and Update then eases it back.
        Vector3 newPos = new Vector3(-offset, offset, 0f);

        bottomLeftSprite.transform.localPosition = defaultBottomLeftPosition + newPos;
        bottomRightSprite.transform.localPosition = defaultBottomRightPosition + newPos;
        topLeftSprite.transform.localPosition = defaultTopLeftPosition + newPos;
        topRightSprite.transform.localPosition = defaultTopRightPosition + newPos;
    }
    //-- end

    public void SetOnTarget( bool onTarget )
    {
        // The acquire clock resets only on a false-to-true change, so repeated SetOnTarget(true)
        // calls keep counting from the first one.
        if (_onTarget == false && onTarget == true) _acquiredAt = Time.time;
        _onTarget = onTarget;
    }

    public void SetAccuracy (float accuracy)
    {
        // While not blind, LateUpdate overwrites this with acquiredPercent every frame.
        _accuracy = accuracy;
    }

    public void SetBlind( bool value )
    {
        // The blind tweens are re-sampled at the current _blindVisibility right away; the flag
        // itself only changes how LateUpdate moves that value.
        blind = value;
        foreach ( var tween in blindMotionTweens )
        {
            tween.Sample(_blindVisibility, false);
        }
    }

    public void SetReticule( bool value )
    {
        sightRoot.SetActive( value ); // can't really close the window or else you can't recentre it.
    }

    public void SetBlindVisibility ( float value )
    {
        // Not clamped here, but LateUpdate clamps the updated value to [0,1] before sampling on
        // its next pass.
        _blindVisibility = value;
    }

    protected override void LateUpdate()
    {
        // set the scale of the distance tweens
        if ( camera3d )
        {
            Vector3 cameraPosition = camera3d.transform.position;
            Vector3 laserVector = transform.position - cameraPosition;
            float laserLength = laserVector.magnitude;
            // With min 0 and max 1000, a reticule 250 units from the camera samples distance
            // tweens at 0.25; nearer than min gives 0, beyond max gives 1.
            float distance = Mathf.Clamp01((laserLength - minCameraDistance) / (maxCameraDistance - minCameraDistance));

            foreach ( var tween in distanceTweens )
            {
                tween.Sample( distance, false );
            }
        }

        base.LateUpdate();

        float moveDist;
        float speedup;

        if ( blind )
        {
            // While blind, visibility depends on how far screenPosition moved since the last
            // frame.
            moveDist = (_lastPosition - screenPosition).magnitude;
            speedup = 1;
        }
        else
        {
            // Outside blind mode moveDist is 0, so visibility always fades, 13 times faster: with
            // blindFadeOutSpeed 3 it drops 39 per second, from 1 to 0 in about two frames at 60
            // fps.
            moveDist = 0;
            speedup = 13;
            // Acquire tweens follow acquiredPercent; 0.5 s into a 1 s acquireTime samples them at
            // 0.5.
            _accuracy = acquiredPercent;
            // tween all the acquired tweens
            foreach ( var tween in acquireTweens )
            {
                tween.Sample( _accuracy, false );
            }
        }
        // Updated every frame, blind or not, so entering blind mode measures movement from the
        // previous frame.
        _lastPosition = screenPosition;
        // Blind at 60 fps with default speeds, moving more than 1 unit adds 2/60 ≈ 0.033 per
        // frame, so full visibility takes about half a second of motion; holding still removes
        // 0.05 per frame.
        float delta = moveDist > 1 ? blindFadeInSpeed : -blindFadeOutSpeed;
        _blindVisibility = Mathf.Clamp01(_blindVisibility + (delta * speedup * Time.smoothDeltaTime));
        foreach ( var tween in blindMotionTweens )
        {
            tween.Sample(_blindVisibility, false);
        }
    }

    //-- corner sprites for repositioning
    private UISprite FindSprite(GameObject root, string name)
    {
        // Returns null if the root, the named child, its first child or that child's UISprite is
        // missing; only the first child is checked.
        Transform childTransform = (root != null) ? root.transform.Find(name) : null;
        Transform widgetTransform = (childTransform != null) ? childTransform.GetChild(0) : null;
        UISprite widget = ( widgetTransform != null) ? widgetTransform.GetComponent<UISprite>() : null;
        return widget;
    }
    //-- end
}
