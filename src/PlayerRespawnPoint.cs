using UnityEngine;

// this class is used to find a player that has fallen off a cliff and needs resetting
public class PlayerRespawnPoint : MonoBehaviour {
}
