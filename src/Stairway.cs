/*
 * Marks a stairway endpoint that links to another stairway through ExitStairway. On Awake it moves
 * its trigger colliders to the Ignore Raycast layer. In Start it clears, with an error, an
 * ExitStairway that has no Stairway component.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Vestibules/Stairway")]
public class Stairway : MonoBehaviour
{	
	public Transform ExitStairway;

    public Stairway ValidateInteraction(Character character)
    {
        // Always accepts; the character is not checked.
        return this;
    }
	    
	public void Awake()
	{
		int layer = LayerMask.NameToLayer("Ignore Raycast");
		Collider[] children = GetComponentsInChildren<Collider>();
		foreach (Collider child in children)
		{
			if (child.isTrigger == true)
			{
				child.gameObject.layer = layer;
			}
		}
	}
	
	void Start()
	{
		if (ExitStairway != null && ExitStairway.GetComponent<Stairway>() == null)
		{
			ExitStairway = null;
			Debug.LogError("Invalid type of object for ExitStairway on stairway " + name);
		}
	}
	
	void Update()
	{
	}

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position + new Vector3(0, 2, 0), "stairs.png");
    }
}
