// Stand-in for Unity's TrackedReference (UnityEngine): base of AnimationState, null-like when empty.
namespace UnityEngine
{
	public class TrackedReference
	{
		/// <summary>
		/// Reference identity only; Unity compares native pointers, so an emptied reference equals
		/// null.
		/// </summary>
		public static bool operator ==(TrackedReference a, TrackedReference b)
		{
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(TrackedReference a, TrackedReference b)
		{
			return !ReferenceEquals(a, b);
		}

		public static implicit operator bool(TrackedReference reference)
		{
			return (object)reference != null;
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
