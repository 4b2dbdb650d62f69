using UnityEngine;

public abstract class ScreenEffect : MonoBehaviour, System.IComparable
{
    public abstract bool Create();
    public abstract void Destroy();
    public abstract void Draw(Camera postCamera, RenderTexture source, RenderTexture destination);
    /// <summary>
    /// True means Draw itself writes the final image into destination.
    /// </summary>
    public abstract bool ReplacesDestination();

    public int Order; // relative drawing order of effects

    // Override this function to receive control before a render operation.
    public virtual void PreRender(Camera postCamera, RenderTexture screenCopy)
    {
    }

    // Override this function to receive control after a render operation.
    public virtual void PostRender(Camera postCamera)
    {
    }

    // Implement IComparable interface
    public int CompareTo(object obj)
    {
        if (obj == null) 
        {
            return 1;
        }

        ScreenEffect otherEffect = obj as ScreenEffect;
        // Sorting puts lower Order values first.
        return this.Order - otherEffect.Order;
    }
}
