using UnityEngine;

// This is a heavy-weight rewrite of Unity's built-in Image Effects - Bloom effect. 
// - separated this effect from Low Dynamic Range to get higher quality bloom versus Full screen bloom
// - added support to scale bloom/threshold/intensity based on the blendTargets in the scene
// - i converted side x side blur to separable blur for bloom
//
class ScreenEffectBloom : ScreenEffect
{
    public bool DebugBloom = false;

    public enum BloomScreenBlendMode
    {
        Screen = 0,
        Add = 1,
    }
    public BloomScreenBlendMode BlendMode = BloomScreenBlendMode.Add;

    private Material separableBlurMat = null;
    private Material screenBlendMat = null;
    private Material brightPassFilterMat = null;

    [Range(0.0f, 2.0f)]
    public float BloomIntensity = 1.0f;
    [Range(0.01f, 0.95f)]
    public float BloomThreshhold = 0.5f;

    private float BlurSpread = 1.5f;
    private int BloomBlurIterations = 2;

    public override bool Create()
    {
        screenBlendMat = DMShaderUtil.CreateShaderMaterial("Hidden/DM Bloom Blend");
        separableBlurMat = DMShaderUtil.CreateShaderMaterial("Hidden/SeparableBlur");
        brightPassFilterMat = DMShaderUtil.CreateShaderMaterial("Hidden/DM BrightPassFilterForBloom");
        return (screenBlendMat!=null && separableBlurMat!=null && brightPassFilterMat!=null);
    }

    public override void Destroy()
    {
        DestroyImmediate(screenBlendMat);
        DestroyImmediate(separableBlurMat);
        DestroyImmediate(brightPassFilterMat);
    }

    public override bool ReplacesDestination()
    {
        return true; // destination is set back to render targets in this method.
    }

    public override void Draw(Camera postCamera, RenderTexture source, RenderTexture destination)
    {
        const RenderTextureFormat rtFormat = RenderTextureFormat.Default;
        // Two half-size and two quarter-size temporaries; each is released right after its last
        // use.
        RenderTexture renderTarget0 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, rtFormat);
        RenderTexture renderTarget1 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, rtFormat);
        RenderTexture renderTarget2 = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0, rtFormat);
        RenderTexture renderTarget3 = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0, rtFormat);

        float aspectRatio = (float)source.width/(float)source.height;

        // Offsets are in UV units, so one step is 1/512 of the texture.
        const float paddingInTexels = 1.0f / 512.0f; // controls the amount of smoothing done in blur

        // bloomThreshold - lowering the threshold brightens the object more
        // bloomIntensity - larger is brighter
        float finalBloomThresh = BloomThreshhold;
        float finalBloomIntensity = BloomIntensity;
        // Now modify the incoming values based on the influences on the given camera
        getModifiedParameters(postCamera, ref finalBloomThresh, ref finalBloomIntensity);

        // Downsample the source to get a smaller texture to deal with
        Graphics.Blit(source, renderTarget0, screenBlendMat, 2);

        // Keep only the bright parts of the image
        BrightFilter(finalBloomThresh, renderTarget0, renderTarget1);

        // Downsample again before blurring
        Graphics.Blit(renderTarget1, renderTarget2, screenBlendMat, 2);

        RenderTexture.ReleaseTemporary(renderTarget0);
        RenderTexture.ReleaseTemporary(renderTarget1);

        // Forces at least one blur pass so renderTarget2 is always blurred.
        if (BloomBlurIterations < 1)
        {
            BloomBlurIterations = 1;
        }

        for (int i = 0; i < BloomBlurIterations; i++)
        {
            // With the defaults (2 iterations, spread 1.5), the offsets are 1.5/512 and then
            // 2.25/512.
            float step = 1.0f + ((float)i * 0.5f);// range[1.0, 1.5, 2.0, ...]

            float iterationOffset = (step * BlurSpread);

            // get horizontal blur
            separableBlurMat.SetVector("offsets", new Vector4(0.0f, paddingInTexels * iterationOffset, 0.0f, 0.0f));
            Graphics.Blit(renderTarget2, renderTarget3, separableBlurMat);

            // get vertical 
            separableBlurMat.SetVector("offsets", new Vector4((paddingInTexels * iterationOffset) / aspectRatio, 0.0f, 0.0f, 0.0f));
            Graphics.Blit(renderTarget3, renderTarget2, separableBlurMat);
        }

        if (DebugBloom == true)
        {
            // Shows only the blurred bright pass, for tuning.
            Graphics.Blit(renderTarget2, destination);
        }
        else
        {
            screenBlendMat.SetFloat("_Intensity", finalBloomIntensity);
            screenBlendMat.SetTexture("_ColorBuffer", source);

            // Add together images
            Graphics.Blit(renderTarget2, destination, screenBlendMat, (int)BlendMode);
        }

        RenderTexture.ReleaseTemporary(renderTarget2);
        RenderTexture.ReleaseTemporary(renderTarget3);
    }

    void BrightFilter(float thresh, RenderTexture from, RenderTexture to)
    {
        // y is the rescale factor for what passes the threshold; a threshold of 0.5 gives 2. The
        // 0.95 cap on the inspector range keeps 1 - thresh from reaching zero.
        brightPassFilterMat.SetVector("threshhold", new Vector4(thresh, 1.0f / (1.0f - thresh), 0.0f, 0.0f));
        Graphics.Blit(from, to, brightPassFilterMat);
    }

    // Iterate over potential screen bloom modifiers and let each one have a say
    // on the impact it should have
    private void getModifiedParameters(Camera postCamera, ref float threshold, ref float intensity)
    {
        float baseThreshold = threshold;
        float baseIntensity = intensity;

        // Only modifiers parented under the post camera count, which ScreenBloomModifier arranges
        // through AttachToCamera.
        ScreenBloomModifier[] modifiers = postCamera.gameObject.GetComponentsInChildren<ScreenBloomModifier>();
        for (int i = 0; i < modifiers.Length; ++i)
        {
            float modWeight = modifiers[i].GetWeight();

            float curThreshold   = Mathf.Lerp(threshold, modifiers[i].BloomThresholdTarget, modWeight);
            float curIntensity   = Mathf.Lerp(intensity, modifiers[i].BloomIntensityTarget, modWeight);

            // Get the smallest value
            baseThreshold = Mathf.Min(baseThreshold, curThreshold); 

            // Get the highest value
            baseIntensity = Mathf.Max(baseIntensity, curIntensity); 
        }

        threshold = baseThreshold;
        intensity = baseIntensity;
    }
}
