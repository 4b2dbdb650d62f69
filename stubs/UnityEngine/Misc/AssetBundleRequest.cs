// Stand-in for Unity's AssetBundleRequest (UnityEngine): an asset load from an AssetBundle, already done.
namespace UnityEngine
{
	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
			isDone = true;
			progress = 1f;
		}

		public Object asset { get; private set; }
	}
}
