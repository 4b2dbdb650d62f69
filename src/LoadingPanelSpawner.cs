/*
 * On start, shows the level loading panel when a next level is queued and that prefab is set,
 * first pointing the layout at the scene's UIRoot. Otherwise it shows the simple loading panel, if
 * that prefab is set.
 */
using UnityEngine;

public class LoadingPanelSpawner : MonoBehaviour
{
    public GameObject LevelLoadingPanelPrefab;

    public GameObject SimpleLoadingPanelPrefab;

    public void Start()
    {
        if (LevelFlow.Instance != null && LevelFlow.Instance.NextLevel != null && LevelLoadingPanelPrefab != null)
        {
            FrontendLayout.instance.SetRoot(Object.FindObjectOfType<UIRoot>());
            SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(LevelLoadingPanelPrefab);
        }
        else if (SimpleLoadingPanelPrefab != null)
        {
            SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(SimpleLoadingPanelPrefab);
        }
    }
}
