/*
 * Uses its own children as prop templates. Awake collects them once, and OnGUI shows one button
 * per child in a 200 by 600 area at (10, 100). Each click makes an active copy of that child at
 * the child's own position and rotation.
 */
using UnityEngine;

public class FX_SpawnProp : MonoBehaviour
{
    GameObject[] props;

    void Awake() {
        // Children are read once, so ones added later get no button.
        props = new GameObject[transform.childCount];
        for(int i=0;i<transform.childCount;i++) {
            props[i] = transform.GetChild(i).gameObject;
        }
    }

    void Update()
    {        
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(10,100,200,600));
        GUILayout.Label("CLICK TO SPAWN EXPLOSIVE PROPS");
        foreach(GameObject p in props) {
            if(GUILayout.Button(p.name)) {
                // The copy is placed on top of its template with no parent, and is activated even
                // if the template is inactive.
                GameObject go = (GameObject)Instantiate(p, p.transform.position, p.transform.rotation);
			    go.SetActive(true);
            }
        }

        GUILayout.EndArea();
    }
}
