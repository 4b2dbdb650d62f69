// Stand-in for Unity's Mesh (UnityEngine): vertex data kept as set (arrays are copied in and out, as Unity does).
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] mVertices = new Vector3[0];
		private Vector3[] mNormals = new Vector3[0];
		private Color32[] mColors32 = new Color32[0];
		private Matrix4x4[] mBindposes = new Matrix4x4[0];
		// The filter this mesh was copied for by MeshFilter.mesh (null for a shared mesh).
		internal MeshFilter owner;

		public Mesh()
		{
			name = string.Empty;
		}

		// A copy of the source's data, under the source's name.
		internal Mesh(Mesh source)
		{
			mVertices = source.mVertices;
			mNormals = source.mNormals;
			mColors32 = source.mColors32;
			mBindposes = source.mBindposes;
			name = source.name;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])mVertices.Clone(); }
			set { mVertices = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])mNormals.Clone(); }
			set { mNormals = Copy(value); }
		}

		// Empty until colours are set.
		public Color32[] colors32
		{
			get { return (Color32[])mColors32.Clone(); }
			set { mColors32 = Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return (Matrix4x4[])mBindposes.Clone(); }
			set { mBindposes = Copy(value); }
		}

		public int vertexCount
		{
			get { return mVertices.Length; }
		}

		// The box around the vertices in the mesh's own space (Unity's Mesh.bounds); empty at the origin without vertices.
		internal Bounds LocalBounds()
		{
			if (mVertices.Length == 0)
			{
				return new Bounds(Vector3.zero, Vector3.zero);
			}
			Bounds bounds = new Bounds(mVertices[0], Vector3.zero);
			for (int i = 1; i < mVertices.Length; i++)
			{
				bounds.Encapsulate(mVertices[i]);
			}
			return bounds;
		}

		private static T[] Copy<T>(T[] value)
		{
			return value != null ? (T[])value.Clone() : new T[0];
		}
	}
}
