/*
 * Finds every component of a requested type on the colliders inside a sphere, through one reusable
 * enumerator instead of a new list per query. OverlapSphere runs the physics query, then clears
 * and re-arms a single static PhysicsOverlapSphereIter with the new collider array and returns it.
 * Each call therefore resets the same object that any earlier caller may still be looping over.
 * CleanUp releases the held colliders between queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class ComponentIter
{
    #region Public Classes
    /// <summary>
    /// Is both the enumerable and its own enumerator, so a foreach over it walks this object's own
    /// index and does not get a fresh cursor.
    /// </summary>
    public class PhysicsOverlapSphereIter : System.Collections.IEnumerator, System.Collections.IEnumerable
    {
        /// <summary>
        /// Starts the index at -1, so reading Current before the first MoveNext throws.
        /// </summary>
        public void Setup(Type componentType, Collider[] colliders)
        {
            this.mComponentType = componentType;
            this.mColliders = colliders;
            this.mIndex = -1;
        }

        // Implement IEnumerator
        public object Current
        {
            get
            {
                try
                {
                    // Looks the component up again on each read rather than caching the one found
                    // by MoveNext.
                    return this.mColliders[this.mIndex].GetComponent(this.mComponentType);
                }
                catch(IndexOutOfRangeException)
                {
                    // Turns a bad index, before the start or past the end, into the exception
                    // IEnumerator users expect.
                    throw new InvalidOperationException();
                }
            }
        }
        public bool MoveNext()
        {
            this.mIndex += 1;

            // The Physics Overlap functions guarantee that all colliders are non null, but do not guarantee that they
            // have our component.

            while(this.mIndex < this.mColliders.Length 
                  && this.mColliders[this.mIndex].GetComponent(this.mComponentType) == null) 
            {
                this.mIndex += 1;
            }

            // True only when the loop stopped on a collider that has the component. For example,
            // with three colliders where only index 2 matches, the first call returns true at 2
            // and the next call returns false at 3.
            return this.mIndex < this.mColliders.Length;
        }
        public void Reset()
        {
            this.mIndex = -1;
        }
        // Implement IEnumerable
		public IEnumerator GetEnumerator()
		{
			return this;
		}
        public void Cleanup()
        {
            if(this.mColliders != null)
                Array.Clear(this.mColliders, 0, this.mColliders.Length);

            this.mComponentType = null;
            this.mColliders = null;
            this.mIndex = -1;
        }

        Type mComponentType;
        Collider[] mColliders;
        int mIndex = -1;
    }

    // It is currently just a subclass because they are functionally identical. We may need to do more in the future.
    public class PhysicsInSphereIter : PhysicsOverlapSphereIter {}
    #endregion

    #region Public Methods
    public static void CleanUp()
    {
        if(Iter_OverlapSphere != null) Iter_OverlapSphere.Cleanup();
    }

    public static PhysicsOverlapSphereIter OverlapSphere(Type type, Vector3 position, float radius, int layerMask)
    {
        if(Iter_OverlapSphere == null)
            Iter_OverlapSphere = new PhysicsOverlapSphereIter();

        // Reset the enumerator before again
        Iter_OverlapSphere.Cleanup();

        // Get a list of all units within the given distance
        Collider[] colliders = Physics.OverlapSphere(position, radius, layerMask);

        Iter_OverlapSphere.Setup(type, colliders);

        return Iter_OverlapSphere;
    }
    public static PhysicsOverlapSphereIter OverlapSphere(Type type, Vector3 position, float radius)
    {
        // A layer mask of -1 has every bit set, so every layer is included.
        return OverlapSphere(type, position, radius, -1);
    }
    public static PhysicsOverlapSphereIter OverlapSphere<T>(Vector3 position, float radius, int layerMask) where T : Component
    {
        return OverlapSphere(typeof(T), position, radius, layerMask);
    }
    public static PhysicsOverlapSphereIter OverlapSphere<T>(Vector3 position, float radius) where T : Component
    {
        return OverlapSphere<T>(position, radius, -1);
    }
    #endregion


    static PhysicsOverlapSphereIter Iter_OverlapSphere;
}
