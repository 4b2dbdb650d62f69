// The keyboard keys an InputMapKeyboard binding may name: the engine's KeyCode values, so a stored
// binding is read with Input.GetKey((KeyCode)value).
global using InputKeyboardButtons = UnityEngine.KeyCode;
