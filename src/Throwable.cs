using UnityEngine;

// Add this component to craft-able bullets (throwables) that can be looted by animals
[AddComponentMenu("Welvidex/Object/Projectiles/Throwable")]
public class Throwable : MonoBehaviour 
{
}
