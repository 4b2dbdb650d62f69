using UnityEngine;

/// <summary>
/// A textured quad one unit across, showing one rectangle of its texture: SetUVs picks the
/// rectangle, so several quads sharing one material can each show a piece of the same image.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class QuadMesh : MonoBehaviour
{
	/// <summary>
	/// The texture coordinates of the corners: bottom left, bottom right, top left, top right.
	/// </summary>
	public Vector2[] uvs = new Vector2[]
	{
		new Vector2(0f, 0f),
		new Vector2(1f, 0f),
		new Vector2(0f, 1f),
		new Vector2(1f, 1f),
	};

	private void Awake()
	{
		Mesh mesh = new Mesh();
		mesh.name = "QuadMesh";
		mesh.vertices = new Vector3[]
		{
			new Vector3(-0.5f, -0.5f, 0f),
			new Vector3(0.5f, -0.5f, 0f),
			new Vector3(-0.5f, 0.5f, 0f),
			new Vector3(0.5f, 0.5f, 0f),
		};
		GetComponent<MeshFilter>().sharedMesh = mesh;
	}

	/// <summary>
	/// The quad shows the texture between v bottom..top and u left..right.
	/// </summary>
	public void SetUVs(float top, float bottom, float left, float right)
	{
		uvs = new Vector2[]
		{
			new Vector2(left, bottom),
			new Vector2(right, bottom),
			new Vector2(left, top),
			new Vector2(right, top),
		};
	}
}
