// Stand-in for NGUI's UIInput: a text entry field (the game only holds a reference to it).
public class UIInput : UnityEngine.MonoBehaviour
{
}
