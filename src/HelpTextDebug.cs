using UnityEngine;

public class HelpTextDebug : MonoBehaviour
{
	public string testHelpDefId;

	void Awake ()
	{
#if !DEBUG
        Destroy(this);
		return;
#endif
    }
	
	void Update ()
	{
		if (!string.IsNullOrEmpty(testHelpDefId) && Input.GetKeyDown(KeyCode.H)) {
			SingletonMonoBehaviour<HelpManager>.instance.Show(testHelpDefId);
		}
	}
}
