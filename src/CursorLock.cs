/*
 * Keeps the mouse cursor locked every frame until Escape is pressed, and locks it again when this
 * object is clicked.
 */
using UnityEngine;

[System.Serializable]
public class CursorLock : MonoBehaviour
{
    private bool cursorLock;	

	public CursorLock()
    {
        cursorLock = true;
    }

    public void OnMouseDown()
    {
        cursorLock=true;
    }
	
	public void Start ()
    {
        Screen.lockCursor = true;
    }	
	public void Update ()
    {
		if(Input.GetKeyDown("escape"))
        {
            cursorLock=false;
        }

        Screen.lockCursor = cursorLock;
    }
}
