using UnityEngine;

// ----------------------------------------------
// CameraTransition Example - works with CameraTransitionManager to animate a reveal of the screen starting from a single point.
//	 Use to make a circle wipe that will rotate around a point to reveal the rest of the world.
//----------------------------------------------
public class CameraTransitionRadial : CameraTransition
{
    public Vector2 CenterPos = new Vector2(0.5f, 0.5f);
    public Color TintColor = Color.red;

    Material blitMaterial;
    Vector2[] lookupTable;

    // CameraTransition code
    // ---------------------------

    public override bool Create()
    {
        // Create shader used to blit to/from texture + control drawing offscreen
        blitMaterial = DMShaderUtil.CreateShaderMaterial("Hidden/ScreenBlit");

        // create a lookup table for our vertex positions
        const int lookupSize = 32; // number of vertices/2 we want to generate
        // Evenly spaced points on the unit circle, 2π/32 apart; entry 8 is (0, 1). The last entry
        // stops short of 2π, and the draw loop closes the circle.
        lookupTable = new Vector2[lookupSize];
        for (int i = 0; i < lookupTable.Length; i++)
        {
            float percent = (float)i / (float)lookupTable.Length;
            float angle = percent * 2.0f * Mathf.PI;
            lookupTable[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }

        return (blitMaterial != null);
    }

    public override bool UpdateCompletion(float percentComplete)
    {
        PercentComplete = percentComplete;

        // Returning false signifies the animation is completed.
        return (percentComplete < 1.0f);
    }

    public override void DrawTransition(RenderTexture imageCopy, RenderTexture destination)
    {
        // tweakable constants

        Vector4 color = new Vector4(1, 1, 1, 1);

        float tintTime = 0.10f; // percent of transition time you want for tinting screen
        // With tintTime 0.10 the reveal waits until 5% of the transition.
        float waitTime = tintTime * 0.5f; // percent of transition time to wait before flipping... warning, 0.5f seems to glitch out...

        // At PercentComplete 0.05 this is 0.5; from 0.10 onward the tint is complete.
        float tintPercent = Mathf.Min(1.0f, PercentComplete / tintTime); // 1 = tint screen done
        // Reaches 0 at 5% and 1 at 100%; at 0.525 it is 0.5.
        float revealPercent = Mathf.Max(0.0f, (PercentComplete - waitTime) / (1.0f - waitTime)); // 0 = no reveal, 1 = revealed

        color.x = Mathf.Lerp(1, TintColor.r, tintPercent);
        color.y = Mathf.Lerp(1, TintColor.g, tintPercent);
        color.z = Mathf.Lerp(1, TintColor.b, tintPercent);

        const float depth = 0.1f; // 0 = at/near, 1 = far

        // Calc dimensions to fit screen and initial scaling

        float aspectRatio = (float)imageCopy.width / (float)imageCopy.height;
        // Distance from CenterPos to the farthest screen corner, with x in aspect-corrected units.
        // For a centred point at 16:9: xRad 0.889, yRad 0.5, revealRad ≈ 1.03.
        float xRad = Mathf.Max(CenterPos.x, 1 - CenterPos.x) * aspectRatio;
        float yRad = Mathf.Max(CenterPos.y, 1 - CenterPos.y);
        float revealRad = Mathf.Sqrt(xRad * xRad + yRad * yRad) * 1.01f; // 1.01 so we definitely reveal all screen pixels

        // scale final radius based on percent complete
        float curRadius = revealRad * (1.0f - revealPercent);
        // Ortho space runs 0..1 on both axes, so x is divided by the aspect ratio to keep the disc
        // round on screen.
        float scaleX = curRadius / aspectRatio;
        float scaleY = curRadius;

        // set rendering to destination texture
        RenderTexture.active = destination;

        blitMaterial.SetTexture("_MainTex", imageCopy);
        blitMaterial.SetVector("_Color", color);

        GL.PushMatrix();
        GL.LoadOrtho();

        // Every pass of the material draws the whole fan.
        for (int i = 0; i < blitMaterial.passCount; ++i)
        {
            blitMaterial.SetPass(i);

            GL.Begin(GL.TRIANGLES);

            // Starting from the last entry adds the closing triangle, so 32 triangles cover the
            // full circle.
            Vector2 oldPos = lookupTable[lookupTable.Length - 1];
            for (int j = 0; j < lookupTable.Length; j++)
            {
                Vector2 newPos = lookupTable[j];

                // since we lose aspect ratio in ortho tranform, stretch x to compensate...
                GL.Vertex3(CenterPos.x + (newPos.x * scaleX), CenterPos.y + (newPos.y * scaleY), depth);
                GL.Vertex3(CenterPos.x + (oldPos.x * scaleX), CenterPos.y + (oldPos.y * scaleY), depth);
                GL.Vertex3(CenterPos.x, CenterPos.y, depth);
                oldPos = newPos;
            }

            GL.End();
        }

        GL.PopMatrix();
    }
}
