/*
 * Models a ladder as a world-space box with two cached end points. Start builds GeoBounds and
 * picks the lowest and highest active child transforms. The Top/Bottom accessors and
 * GetClosestEndTransform read those cached ends, so they need Start to have run first. IsAtTop and
 * IsAtBottom split the ladder at the bounds center, and the gizmo sketches rails and rungs in the
 * editor.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Platforms/Ladder")]
public class Ladder : MonoBehaviour
{
		public Bounds GeoBounds { get; private set; }
		public Character Owner { get; set; }
		public bool IsSideLadder;
		public Vector3 RungOffset = new Vector3(0, 0, -0.15f);
	
		public Vector3 Center = Vector3.zero;
		public Vector3 Extents = new Vector3(0.5f, 1.0f, 0.0f);
	
		private Transform mTopTransform;
		private Transform mBottomTransform;
	
		public Transform TopTransform {
				get { return mTopTransform; }
		}
	
		public Transform BottomTransform {
				get { return mBottomTransform; }
		}
	
	
	
		public void Start ()
		{
				// Extents is a half-size, so it is doubled after scaling by localScale; Extents
				// (0.5,1,0) with scale (1,2,1) gives size (1,4,0). Center is added unscaled and
				// unrotated.
				GeoBounds 
			= new Bounds (Center + transform.position, 
						  Vector3.Scale (Extents, transform.localScale) * 2);
		CacheTopAndBottomTransforms(); // Cache the extents of the ladder
		}
	
		public Ladder ValidateInteraction(Character character) 
		{
			return this;
		}
	
		public bool IsAtTop(Character character)
		{
				// Both checks use strict comparisons, so a character exactly at the center height
				// counts as neither at the top nor at the bottom.
				return character.transform.position.y > this.GeoBounds.center.y;
		}
	
		public bool IsAtBottom(Character character)
		{
				return character.transform.position.y < this.GeoBounds.center.y;
		}
	
		void CacheTopAndBottomTransforms()
		{
				// Both ends start at the ladder's own transform, and a child only replaces one if
				// it is strictly lower or higher. With no active children, both ends stay the
				// ladder itself.
				Transform topBottomTransform = transform;
				Transform topTopTransform = topBottomTransform;
		
				for (int childIndex = 0; 
				     childIndex < this.transform.childCount; 
						 childIndex++) 
				{
						Transform childTransform = this.transform.GetChild(childIndex);
						if (childTransform.gameObject.activeInHierarchy) 
						{
								if(childTransform.position.y < topBottomTransform.position.y)
								{
									topBottomTransform = childTransform;
								}
								if(childTransform.position.y > topTopTransform.position.y)
								{
									topTopTransform = childTransform;
								}
						}
				}
		
				mTopTransform = topTopTransform;
				mBottomTransform = topBottomTransform;
		}
	
		/// <summary>
		/// Gets the transform closest to the position paramater given.
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="t"></param>
		/// <param name="isBottom"></param>
		public void GetClosestEndTransform(Vector3 pos, out Transform t, out bool isBottom)
		{
			float bottomDist = Mathf.Abs(pos.y - mBottomTransform.position.y);
			float topDist = Mathf.Abs(pos.y - mTopTransform.position.y);
			// On equal distances the bottom end wins.
			if (topDist < bottomDist)
			{
				isBottom = false;
				t = mTopTransform;
			}
			else
			{
				isBottom = true;
				t = mBottomTransform;
			}
		
		}
	
		void OnDrawGizmosSelected() {
		// With Extents.y 1 and lossyScale.y 3, the spacing is 1*3*2-2 = 4.
		float rungSpacing = (this.Extents.y * this.transform.lossyScale.y * 2 - 2);
			
			Vector3 posTopRung = this.transform.position + this.transform.rotation * RungOffset;
			Vector3 posBottomRung = this.transform.position + Vector3.up * rungSpacing + this.transform.rotation * RungOffset;

				Gizmos.color = Color.white;             
				Gizmos.DrawSphere(posTopRung, 0.15f);
				Gizmos.DrawSphere(posBottomRung, 0.15f);
		
				Gizmos.DrawLine(posTopRung, posTopRung - this.transform.forward);
				Gizmos.DrawLine(posBottomRung, posBottomRung - this.transform.forward);
				Gizmos.DrawLine(posTopRung, posBottomRung);
				// Each rail sits Extents.x * 0.5 to either side of the center line along
				// transform.right.
				Vector3 offset = Extents.x * 0.5f * this.transform.right;
				
				Gizmos.DrawLine(posTopRung - offset, posBottomRung - offset);
				Gizmos.DrawLine(posTopRung + offset, posBottomRung + offset);
				Gizmos.DrawLine(posBottomRung - offset, posBottomRung + offset);
				Gizmos.DrawLine(posTopRung - offset, posTopRung + offset);
		}
}
