/*
 * Tags an object with the category it is randomized under.
 */
using UnityEngine;

public class ObjectRandomizationActivator : MonoBehaviour
{
    public enum ObjectType
    {
        None,
        Safe,
        Explodable,
        SecurityCamera
    }

    public ObjectType ActivatorType;
}
