using UnityEngine;
using System.Text;

/// <summary>
/// A lot of these assume the line ends at this object, but this doesn't really matter for the test. 
/// Realistically other objects may test each component interaction.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Bounds/Bounding Test")]
public class DMBoundsTest : MonoBehaviour
{
	public TextMesh TextDisplay;
	public DMBounds TestVolume;
	public DMBoundsTest LineEnd;

	public void OnDrawGizmosSelected()
	{
		// get 'real' method
		DMBoundsSphere spheretest=TestVolume as DMBoundsSphere;
		// Each concrete type is cast to reach its gizmo method; a volume of any type not listed
		// draws nothing here.
		if(spheretest!=null)
		{
			spheretest.OnDrawGizmosSelected();
		}

		// get 'real' method
		DMBoundsCube cubetest=TestVolume as DMBoundsCube;
		if(cubetest!=null)
		{
			cubetest.OnDrawGizmosSelected();
		}

		// get 'real' method
		DMBoundsCapsule capsuletest=TestVolume as DMBoundsCapsule;
		if(capsuletest!=null)
		{
			capsuletest.OnDrawGizmosSelected();
		}

		// get 'real' method
		DMBoundsCone conetest=TestVolume as DMBoundsCone;
		if(conetest!=null)
		{
			conetest.OnDrawGizmosSelected();
		}

		if(LineEnd!=null)
		{
			Gizmos.color=Color.cyan;
			Gizmos.DrawLine(transform.position,LineEnd.transform.position);
		}

		if(TestVolume!=null)
		{
			StringBuilder valueBuffer=new StringBuilder(50);

			valueBuffer.Append("BoundTest:");

			// point
			float distance;
			// Uppercase labels mean a hit; lowercase labels show the distance for a miss.
			if(TestVolume.IsIntersect(transform.position,out distance))
			{
				valueBuffer.Append(" POINT");
			}
			else
			{
				valueBuffer.Append(string.Format(" point({0})",distance));
			}

			if(LineEnd!=null)
			{
				// line
				Vector3 intersect;
				if(TestVolume.IsIntersect(DMLine.FromPoints(transform.position,LineEnd.transform.position),out intersect,out distance))
				{
					valueBuffer.Append(string.Format(" LINE"));
				}
				else
				{
					valueBuffer.Append(string.Format(" line({0})",distance));
				}
				// The marker is drawn whether or not the line hits; with a cube volume the line
				// test leaves intersect at the world origin.
				DMDebug.DrawTransform(intersect,0.2f,Color.red);

				// line segment
				float tSegment;
				if(TestVolume.IsIntersect(DMLineSegment.FromPoints(transform.position,LineEnd.transform.position),out intersect,out distance,out tSegment))
				{
					valueBuffer.Append(string.Format(" SEGMENT"));
				}
				else
				{
					valueBuffer.Append(string.Format(" segment({0})",distance));
				}
				DMDebug.DrawTransform(intersect,0.2f,Color.yellow);
			}

			if(TextDisplay!=null)
			{
				TextDisplay.text=valueBuffer.ToString();
			}
		}
		else if(TextDisplay!=null)
		{
			// Cleared so a stale result does not stay on screen after the volume is removed.
			TextDisplay.text=string.Empty;
		}
	}
}
