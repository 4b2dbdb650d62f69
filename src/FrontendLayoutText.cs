using UnityEngine;

/// <summary>
/// Gives the UILabel beside it a colour of the frontend palette, so text follows the layout.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class FrontendLayoutText : MonoBehaviour
{
	public FrontendLayout.LayoutColor color = FrontendLayout.LayoutColor.Primary3;

	private void Start()
	{
		UpdateLayout();
	}

	public void UpdateLayout()
	{
		GetComponent<UILabel>().color = FrontendLayout.instance.GetColor(color);
	}
}
