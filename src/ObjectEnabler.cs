/*
 * Disables the listed behaviours on Awake and enables them again when a CharacterController enters
 * this object's trigger. When PlayerOnly is set, only a collider tagged "Player" triggers this.
 * Nothing here disables them again when the collider leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectEnabler : MonoBehaviour
{
    public List<MonoBehaviour> Objects = new List<MonoBehaviour>();
    public bool PlayerOnly = true;

    public void Awake()
    {
        if (Objects != null)
        {
            foreach(MonoBehaviour monoBehaviour in Objects)
            {
                if(monoBehaviour != null)
                {
                    monoBehaviour.enabled = false;
                }
            }
        }

        // The trigger volume goes on the Ignore Raycast layer so that raycasts pass through it.
        if (this.collider != null)
        {
            this.collider.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }
    }

    public void OnTriggerEnter(Collider collider)
    {
        // Colliders of any other type are ignored even when PlayerOnly is false.
        CharacterController playerCharacter = collider as CharacterController;
        if (playerCharacter != null)
        {
            if (!PlayerOnly || collider.tag == "Player")
            {
                foreach (MonoBehaviour monoBehaviour in Objects)
                {
                    if (monoBehaviour != null)
                    {
                        monoBehaviour.enabled = true;
                    }
                }
            }
        }
    }
}
