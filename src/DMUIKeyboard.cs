/*
 * Empty keyboard singleton component; declares only a parameterless public constructor.
 */
using UnityEngine;

public class DMUIKeyboard : SingletonMonoBehaviour<DMUIKeyboard> {
	public DMUIKeyboard() {
	}
}
