// Stand-in for Unity's Renderer (UnityEngine): materials, bounds and visibility kept as state; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] mMaterials = new Material[0];
		private MaterialPropertyBlock mPropertyBlock;

		public bool enabled { get; set; } = true;

		// Unity's answer depends on the cameras; here a renderer is seen while it is enabled and its object active.
		public bool isVisible
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set { SetSlot(0, value); }
		}

		// A copy of the array; assign it back to change the renderer.
		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set
			{
				mMaterials = value != null ? (Material[])value.Clone() : new Material[0];
			}
		}

		// The first time, the shared material is replaced by a copy of its own for this renderer (as Unity does),
		// which later reads (also of sharedMaterial) return.
		public Material material
		{
			get { return Instance(0); }
			set { SetSlot(0, value); }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mMaterials.Length; i++)
				{
					Instance(i);
				}
				return (Material[])mMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		// World box of the mesh (of a MeshFilter on the object, or a skinned mesh), or else of a unit cube around the transform.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = RenderedMesh();
				Bounds local = mesh != null ? mesh.LocalBounds() : new Bounds(Vector3.zero, Vector3.one);
				return WorldBounds(local, transform.localToWorldMatrix);
			}
		}

		// The block's values are copied, as Unity does.
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			mPropertyBlock = properties != null ? properties.Copy() : null;
		}

		internal virtual Mesh RenderedMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		private Material Instance(int slot)
		{
			if (slot >= mMaterials.Length || mMaterials[slot] == null)
			{
				return null;
			}
			if (!ReferenceEquals(mMaterials[slot].owner, this))
			{
				Material copy = new Material(mMaterials[slot]);
				copy.name = mMaterials[slot].name + " (Instance)";
				copy.owner = this;
				mMaterials[slot] = copy;
			}
			return mMaterials[slot];
		}

		private void SetSlot(int slot, Material value)
		{
			if (slot >= mMaterials.Length)
			{
				System.Array.Resize(ref mMaterials, slot + 1);
			}
			mMaterials[slot] = value;
		}

		// The axis-aligned box around the eight corners of a local box.
		private static Bounds WorldBounds(Bounds local, Matrix4x4 localToWorld)
		{
			Vector3 min = local.min;
			Vector3 max = local.max;
			Bounds world = new Bounds(localToWorld.MultiplyPoint3x4(min), Vector3.zero);
			for (int corner = 1; corner < 8; corner++)
			{
				Vector3 point = new Vector3((corner & 1) != 0 ? max.x : min.x, (corner & 2) != 0 ? max.y : min.y, (corner & 4) != 0 ? max.z : min.z);
				world.Encapsulate(localToWorld.MultiplyPoint3x4(point));
			}
			return world;
		}
	}
}
