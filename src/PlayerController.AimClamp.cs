using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
	[System.Serializable]
	public class AimClamp
	{
		public Vector2 ViewportMin = new Vector2( 0, 0 );
		public Vector2 ViewportMax = new Vector2( 1, 1 );

		/// <summary>
		/// Intended for only use in-game, so it assumes a 16:9 aspect ratio rather than screen.aspect
		/// Picks the viewport position closest to the specified position
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public Vector3 Clamp( Vector3 pos )
		{
			// Clamp bounds are authored for 16:9. x is rescaled about the center, clamped, then
			// mapped back; at 4:3 the factor is 0.75, so x 0.9 is clamped as 0.8. y is not
			// rescaled.
			float clampAspect = CameraManager.LiveCamera.aspect / ( 16.0f / 9.0f );
			pos.x = 0.5f + clampAspect * ( pos.x - 0.5f );
			Vector3 posClamped = new Vector3( Mathf.Clamp( pos.x, ViewportMin.x, ViewportMax.x ), Mathf.Clamp( pos.y, ViewportMin.y, ViewportMax.y ), pos.z );
			posClamped.x = 0.5f + ( posClamped.x - 0.5f ) / clampAspect;

			return posClamped;
		}
	}
}
