/// <summary>
/// The game's buttons, each fed by the real buttons the input maps bind to it. The values run from
/// 0 with no gaps: InputMapBase indexes its state arrays by them, and Validate matches saved
/// bindings by name.
/// </summary>
public enum InputVirtualButtons
{
	// Movement
	MoveUp,
	MoveDown,
	MoveLeft,
	MoveRight,
	Jump,
	Dive,
	DiveLeft,
	DiveRight,
	LedgeDrop,

	// Cover
	EnterCover,
	ExitCover,
	SwitchCover,

	// Actions
	Interact,
	HandToHand,
	Aim,
	Fire,
	Reload,
	SelectWeaponUp,
	SelectWeaponDown,
	SelectWeaponLeft,
	SelectWeaponRight,

	// Menus
	MenuUp,
	MenuDown,
	MenuLeft,
	MenuRight,
	PageUp,
	PageDown,
	PageLeft,
	PageRight,
	DPadUp,
	DPadDown,
	DPadLeft,
	DPadRight,
	Enter,
	Back,
	Pause,

	// Debug
	DebugMenu,
	DebugTeleportModeA,
	DebugTeleportModeB,
	DebugTeleport_Forward,
	DebugTeleport_Backward,
}
