/*
 * Attaches an AudioCollisionMaterial value to a game object through a public field.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Audio/Audio Collision Info")]
public class AudioCollisionInfo : MonoBehaviour 
{
    public AudioCollisionMaterial MaterialType;
}
