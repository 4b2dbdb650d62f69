/*
 * Component whose Start and OnDestroy callbacks are both empty.
 */
using UnityEngine;

public class CameraRTCleanup : MonoBehaviour 
{
    void Start() {
    } 

    void OnDestroy() {
    }
}
