/*
 * Stretches and rotates a dashed line from this object's position toward a destination transform
 * or fixed point each LateUpdate, working in UI space through camera3d. The line is scaled to half
 * the UI distance and the material's dash offset advances by speed per second so the dashes
 * scroll. Nothing is updated while target is null.
 */
using UnityEngine;

public class DottedLine : DMUISpatial
{
	public Transform line;
	public Transform destinationTarget;
	public Vector3 destinationPosition;
	public bool destinationPositionIsLocal;
	public float speed;
	
	private Material _lineMaterial;
	private float _offset;

	protected override void Awake ()
	{
		base.Awake();

		Renderer lineRenderer = line.GetComponentInChildren<Renderer>();
		if (lineRenderer) {
			// Renderer.material returns a per-renderer material instance, so the SetFloat calls
			// below affect only this line.
			_lineMaterial = lineRenderer.material;
		}
	}
	
	protected override void LateUpdate ()
	{
		base.LateUpdate();

		if(target == null)
		{
			return;
		}

		Vector3 start = transform.position;
		Vector3 destination = destinationTarget != null ? destinationTarget.position : destinationPosition;
		// A local destination is rotated by target's rotation and added to the start, so it
		// follows the target's orientation.
		if (!destinationTarget && destinationPositionIsLocal) {
			destination = start + target.rotation * destination;
		}

		Vector3 sourceUIPos = camera3d.WorldToUIPoint(start);
		Vector3 destinationUIPos = camera3d.WorldToUIPoint(destination);

		Vector2 dir			= destinationUIPos - sourceUIPos;
		// The angle of the UI-space direction from the x axis sets the Z rotation of the whole
		// element.
		float angle			= DMVector3.PlanarAngle(Vector2.right, dir);

		transform.localRotation = Quaternion.Euler(0, 0, angle);

		float length		= dir.magnitude * 0.5f;

		// Scale line so that ends meet exactly.
		Vector3 scale = line.localScale;
		scale.x = length;
		line.localScale = scale;

		if (_lineMaterial) {
			_lineMaterial.SetFloat("_LineLength", length/100.0f);
			_lineMaterial.SetFloat("_DashOffset", _offset);
			_offset += speed * Time.deltaTime;			
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(destinationPosition, Vector3.one * 0.5f);
	}
}
