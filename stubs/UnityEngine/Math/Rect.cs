// Stand-in for Unity's Rect (UnityEngine): a 2D rectangle from x, y, width and height.
using System.Globalization;

namespace UnityEngine
{
	public struct Rect
	{
		private float mX;
		private float mY;
		private float mWidth;
		private float mHeight;

		public Rect(float x, float y, float width, float height)
		{
			mX = x;
			mY = y;
			mWidth = width;
			mHeight = height;
		}

		public float x
		{
			get { return mX; }
			set { mX = value; }
		}

		public float y
		{
			get { return mY; }
			set { mY = value; }
		}

		public float width
		{
			get { return mWidth; }
			set { mWidth = value; }
		}

		public float height
		{
			get { return mHeight; }
			set { mHeight = value; }
		}

		/// <summary>
		/// xMin, yMin, xMax and yMax are read-only in this stub, unlike Unity, where setting any of
		/// them moves that edge while the opposite edge stays put.
		/// </summary>
		public float xMin
		{
			get { return mX; }
		}

		public float yMin
		{
			get { return mY; }
		}

		public float xMax
		{
			get { return mX + mWidth; }
		}

		public float yMax
		{
			get { return mY + mHeight; }
		}

		// As Unity: the minimum edges are inside, the maximum edges outside.
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override bool Equals(object other)
		{
			if (!(other is Rect))
			{
				return false;
			}
			Rect r = (Rect)other;
			return mX.Equals(r.mX) && mY.Equals(r.mY) && mWidth.Equals(r.mWidth) && mHeight.Equals(r.mHeight);
		}

		public override int GetHashCode()
		{
			return mX.GetHashCode() ^ (mWidth.GetHashCode() << 2) ^ (mY.GetHashCode() >> 2) ^ (mHeight.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mX, mY, mWidth, mHeight);
		}
	}
}
