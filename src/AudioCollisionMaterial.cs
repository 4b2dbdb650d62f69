/// <summary>
/// The surface an object is made of, for the sound of its collisions (AudioCollisionInfo).
/// </summary>
public enum AudioCollisionMaterial
{
	Default,
	Concrete,
	Metal,
	Wood,
	Glass,
	Plastic,
	Flesh
}
