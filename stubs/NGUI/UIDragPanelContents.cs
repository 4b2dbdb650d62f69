// Stand-in for NGUI's UIDragPanelContents: marks an object whose drags move a draggable panel.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;
}
