using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
}
