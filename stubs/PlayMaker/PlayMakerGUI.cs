// Stand-in for PlayMaker's PlayMakerGUI component (global): draws nothing here; the game only finds and removes it.
using UnityEngine;

public class PlayMakerGUI : MonoBehaviour
{
}
