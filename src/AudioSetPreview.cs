/*
 * Draws an IMGUI preview panel for audio sets: an upper scroll view lists the active sets with
 * Remove, Play and Stop buttons; a row of tabs picks which list fills the lower selection scroll
 * view, whose rows can Add or Remove sets; and page buttons sit below it. Keyboard and joystick
 * navigation walks a static table of major controls linked by neighbour identifiers, while each
 * scroll view's per-row minor controls are rebuilt on every OnGUI pass. Each OnGUI pass reads
 * input first, then lays out and draws, then applies queued removals, clears the last-played info
 * once nothing plays, and finally forces focus. The active sets and their playing instances are
 * parallel lists matched by index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AudioSetPreview : MonoBehaviour
{
	/// <summary>
	/// These are fractions of the screen size. For example, at 1920x1080 the area starts at (96,
	/// 183.6) and is 1728 by 842.4, the active view is 399.6 high and the selection view is 291.6
	/// high.
	/// </summary>
	public	const float			ScreenBorderSize = 0.05f;
	public	const float			HudHeight = 0.17f;
	public	const float			ActiveBorderSize = 0.01f;
	public	const float			TabHeight = 0.1f;
	/// <summary>
	/// Height of each row in pixels; UpdateScrollPosition assumes rows are 34 pixels apart.
	/// </summary>
	public	const float			ScrollButtonHeight = 30.0f;

	private	const string		mAudioSetSuffix = ".audioset.asset";

	public	string[]			AudioSetFolders = null;

	public	List<AudioSet>		AudioSets = new List<AudioSet>();

	/// <summary>
	/// Index i here matches index i in mActiveInstances, so every insert or removal must keep both
	/// lists aligned.
	/// </summary>
	private	List<AudioSet>		mActiveAudioSet = new List<AudioSet>();
	private	List<AudioSetInstance>	mActiveInstances = new List<AudioSetInstance>();
	/// <summary>
	/// Removals are queued here and applied after layout, so mActiveAudioSet does not change while
	/// OnGUI loops over it to draw the rows.
	/// </summary>
	private	List<AudioSet>		mRemoveAudioSet = new List<AudioSet>();

	private	Vector2				mActiveScrollPos = Vector2.zero;

	/// <summary>
	/// These lists back the Folders, VO, Music and Streams tabs; mCurrentSelectionList points at
	/// one of them or at AudioSets.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private	List<AudioSet>		mFolderAudioSet = new List<AudioSet>();

	[SerializeField]
	[HideInInspector]
	private	List<AudioSet>		mVOAudioSet = new List<AudioSet>();

	[SerializeField]
	[HideInInspector]
	private	List<AudioSet>		mMusicAudioSet = new List<AudioSet>();

	[HideInInspector]
	[SerializeField]
	private	List<AudioSet>		mStreamAudioSet = new List<AudioSet>();

	private	Vector2				mSelectionScrollPos = Vector2.zero;

	private	List<AudioSet>		mCurrentSelectionList = null;

	/// <summary>
	/// Filled by the Play button and reset to null in OnGUI once no tracked instance is active.
	/// </summary>
	private	string				mLastPlayedName = null;
	private	AudioClip			mLastClip = null;
	private	AudioStreamDef		mLastStreamDef = null;

	/// <summary>
	/// The enum order is also the priority: when several inputs fire in one frame, UpdateInputKey
	/// takes the lowest value.
	/// </summary>
	private enum InputKeys
	{
		None = 0,
		MajorLeft,
		MajorRight,
		MajorUp,
		MajorDown,
		MinorLeft,
		MinorRight,
		MinorUp,
		MinorDown,

		Activate,

		/// <summary>
		/// Count is not an input; it sizes the per-frame key array.
		/// </summary>
		Count,
	}

	// define the controls
	private class ControlData
	{
		/// <summary>
		/// A node in the navigation graph. Left, Right, Up and Down hold a neighbour's Identifier,
		/// and that Identifier is also the GUI control name used for focus.
		/// </summary>
		public	Types	Type = Types.Button;
		public	string	Identifier = null;

		public	string	Left = null;
		public	string	Right = null;
		public	string	Up = null;
		public	string	Down = null;

		/// <summary>
		/// Only the scroll views get minor controls; they are built row by row while the rows are
		/// drawn.
		/// </summary>
		public	List<ControlData> MinorControls = null;

		/// <summary>
		/// Number of controls per row, used to turn a minor index into a row. Example: index 7 with
		/// 3 per row is row 2.
		/// </summary>
		public	int		RowCount = 0;

		public	enum Types
		{
			Button,
			ScrollView,
		}
	}

	/// <summary>
	/// Identifiers must match the names given to Button and FindMajorControl. This table is static,
	/// so the MinorControls written into it during OnGUI are shared by every AudioSetPreview
	/// instance.
	/// </summary>
	private static	ControlData[]		mMajorControls = new ControlData[]
	{
		new ControlData(){	Type = ControlData.Types.ScrollView, Identifier = "Active Scroll View", 
							Right = "AudioSets", Down = "AudioSets"},
		new ControlData(){	Identifier = "AudioSets",		Left = "Active Scroll View", Right = "Folders", 
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Identifier = "Folders",			Left = "AudioSets", Right = "VO", 
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Identifier = "VO",				Left = "Folders", Right = "Music", 
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Identifier = "Music",			Left = "VO", Right = "Streams", 
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Identifier = "Streams",			Left = "Music", Right = "Reset", 
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Identifier = "Reset",			Left = "Streams", Right = "Select Scroll View",
							Up = "Active Scroll View", Down = "Select Scroll View"},
		new ControlData(){	Type = ControlData.Types.ScrollView, Identifier = "Select Scroll View", 
							Left = "Reset", Right = "Page Up", Up = "AudioSets", Down = "Page Up"},
		new ControlData(){	Identifier = "Page Up",			Left = "Select Scroll View", Right = "Page Down", 
							Up = "Select Scroll View"},
		new ControlData(){	Identifier = "Page Down",		Left = "Page Up", 
							Up = "Select Scroll View"},
	};

	/// <summary>
	/// Minor list of the current major control, taken from the previous OnGUI pass.
	/// </summary>
	private	List<ControlData>			mMinorControls = null;

	// index into the list of major controls (above)
	private	int							mMajorControlIndex = 0;

	// index into mMinorControls for the list of controls on the currently selected major control
	private	int							mMinorControlIndex = 0;

	// we need this just so we can handle the 'enter' case for a dynamically added button
	private	string						mButtonPressed = null;

	/// <summary>
	/// mLastInput latches a key until release. This way a second OnGUI call in the same frame
	/// returns None instead of handling the same GetKeyDown twice.
	/// </summary>
	private	InputKeys					mLastInput = InputKeys.None;
	private	InputKeys					mCurrentInput = InputKeys.None;
	private	int							mLastRepeatFrame = 0;

	/// <summary>
	/// Starts with every set in AudioSets active; AddAudioSet skips duplicates. The selection view
	/// shows AudioSets until a tab is chosen.
	/// </summary>
	public void Awake()
	{
		for (int i = 0; i < AudioSets.Count; ++i)
		{
			AddAudioSet(AudioSets[i]);
		}
		mCurrentSelectionList = AudioSets;
	}

	public void OnGUI()
	{
		// Rects made after BeginArea are relative to the area, so only the width and height of
		// activeRect and selectRect are used below.
		float screenBorder = Screen.width * ScreenBorderSize;
		float hudBorder = Screen.height * HudHeight;
		float bottomBorder = Screen.height * ScreenBorderSize;

		float activeBorder = Screen.width * ActiveBorderSize;
		float activeVBorder = Screen.height * ActiveBorderSize;
		float tabHeight = Screen.height * TabHeight;

		Rect areaRect = new Rect(screenBorder, hudBorder, 
									Screen.width - screenBorder * 2.0f, 
									Screen.height - bottomBorder - hudBorder);
		Rect activeRect = new Rect(activeBorder, activeVBorder, 
									areaRect.width - activeBorder * 2.0f, 
									areaRect.height / 2.0f - activeVBorder * 2.0f);
		// The selection view is one tab row shorter than the active view so the tabs fit in the
		// lower half.
		Rect selectRect = new Rect(activeBorder, activeVBorder, 
									areaRect.width - activeBorder * 2.0f, 
									areaRect.height / 2.0f - tabHeight - activeVBorder * 2.0f);

		// Input must be handled before any Button call, because Button checks mButtonPressed,
		// which is set here.
		UpdateInput();

		ControlData majorControl = GetMajorControl();
		ControlData minorControl = GetMinorControl();

		GUILayout.BeginArea(areaRect);
		{
			ControlData scrollView = FindMajorControl("Active Scroll View");

			// This uses the minor list built on the previous pass, so it must run before
			// MinorControls is set to null and rebuilt by the rows.
			mActiveScrollPos = UpdateScrollPosition(scrollView, mActiveScrollPos, activeRect);

			scrollView.MinorControls = null;		// no minor controls

			GUI.SetNextControlName("Active Scroll View");
			mActiveScrollPos = GUILayout.BeginScrollView(mActiveScrollPos, 
														GUILayout.Width(activeRect.width), GUILayout.Height(activeRect.height));
			// Each row appends three minor controls to the active scroll view.
			for (int i = 0; i < mActiveAudioSet.Count; ++i)
			{
				AudioSet set = mActiveAudioSet[i];
				OnGUIActiveAudioSet(set);
			}

			GUILayout.EndScrollView();

			// active audio set name/clip info 
			GUILayout.BeginHorizontal();
			{
				if (mLastPlayedName != null)
				{
					GUILayout.Label("Clip/Stream: " + mLastPlayedName);
				}
				else
				{
					GUILayout.Label("Selected Control: " + majorControl.Identifier);
				}
				GUILayout.FlexibleSpace();

				// The stream start and end are shown only when the last played name matched an
				// AudioStreamDef.
				GUILayout.Label(mLastStreamDef != null ? string.Format("Start: {0} Finish {1}", mLastStreamDef.StartTime, mLastStreamDef.EndTime) : string.Empty);

				GUILayout.FlexibleSpace();

				GUILayout.Label(mLastClip != null ? "Active Clip: " + mLastClip.name : string.Empty);
			}
			GUILayout.EndHorizontal();

			// now create the tabs for switching
			GUILayout.BeginHorizontal();
			{
				List<AudioSet> pushList = null;

				// If more than one tab reports a press, the later one wins, because each
				// assignment overwrites pushList.
				if (Button("AudioSets"))
				{
					pushList = AudioSets;
				}
				if (Button("Folders"))
				{
					pushList = mFolderAudioSet;
				}
				if (Button("VO"))
				{
					pushList = mVOAudioSet;
				}
				if (Button("Music"))
				{
					pushList = mMusicAudioSet;
				}
				if (Button("Streams"))
				{
					pushList = mStreamAudioSet;
				}

				if (pushList != null)
				{
					mCurrentSelectionList = pushList;
					mSelectionScrollPos = Vector2.zero;
					// Instances are stored by the index of their set in the active list, so they
					// are dropped when the view changes.
					mActiveInstances.Clear();		// reset all the instances when changing tabs
				}

				GUILayout.FlexibleSpace();
				// Reset only queues every active set for removal; the lists change after EndArea.
				if (Button("Reset"))
				{
					ResetActive();
				}
			}
			GUILayout.EndHorizontal();

			ControlData selectScrollView = FindMajorControl("Select Scroll View");

			// Keeps the focused selection row visible before the rows are rebuilt.
			mSelectionScrollPos = UpdateScrollPosition(selectScrollView, mSelectionScrollPos, selectRect);

			selectScrollView.MinorControls = null;		// no minor controls

			GUI.SetNextControlName("Select Scroll View");
			mSelectionScrollPos = GUILayout.BeginScrollView(mSelectionScrollPos, 
														GUILayout.Width(selectRect.width), GUILayout.Height(selectRect.height));
			// Removals queued by these rows are deferred, so this foreach is safe even when
			// mCurrentSelectionList changes state.
			foreach (AudioSet set in mCurrentSelectionList)
			{
				OnGUISelectAudioSet(set);
			}

			GUILayout.EndScrollView();

			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			{
				// page controls
				if (Button("Page Up"))
				{
					// Moves by one visible height. Example: at y 400 with a 291.6 view, Page Up
					// gives 108.4.
					mSelectionScrollPos.y -= selectRect.height;
				}
				GUILayout.FlexibleSpace();
				if (Button("Page Down"))
				{
					mSelectionScrollPos.y += selectRect.height;
				}
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndArea();

		// process the remove list
		foreach (AudioSet set in mRemoveAudioSet)
		{
			// A removed set shifts later indices down by one, so the instance at the same index is
			// removed too. That keeps the two lists aligned. A set queued twice is found only the
			// first time.
			int index = mActiveAudioSet.IndexOf(set);
			if (index >= 0)
			{
				mActiveAudioSet.Remove(set);
				if (index < mActiveInstances.Count)
				{
					mActiveInstances.RemoveAt(index);
				}
			}
		}
		// clear the remove list
		mRemoveAudioSet.Clear();

		// we could be going to the next sound, so just make sure we don't have any playing
		if (!IsAnyInstancePlaying())
		{
			// Play fills these, and they stay until every tracked instance has stopped.
			mLastPlayedName = null;
			mLastClip = null;
			mLastStreamDef = null;
		}

		// kind of redundant, but just makes sure one of the items always has the keyboard focus, 
		// this avoid the 'enter' key being picked up by buttons
		if (minorControl != null)
		{
			// The minor control is preferred because, when a scroll view is selected, focus
			// belongs to a row button.
			GUI.FocusControl(minorControl.Identifier);
		}
		else
		{
			GUI.FocusControl(majorControl.Identifier);
		}
	}

	/// <summary>
	/// Moves focus through the control graph and sets mButtonPressed when Activate lands on a
	/// button.
	/// </summary>
	private void UpdateInput()
	{
		// get the control we're working with now
		ControlData majorControl = mMajorControls[mMajorControlIndex];
		// Refreshes from the major control in case the rows rebuilt its list since the last call.
		mMinorControls = majorControl.MinorControls;

		// check and update input based on input code and controller structure
		InputKeys inputKey = UpdateInputKey();

		// process major controls - control,
		if (inputKey == InputKeys.MajorLeft || (majorControl.MinorControls == null && inputKey == InputKeys.MinorLeft))
		{
			// Without minor controls, the minor direction keys move between major controls as
			// well.
			majorControl = FocusMajorControl(majorControl.Left);
		}
		else if (inputKey == InputKeys.MajorRight || (majorControl.MinorControls == null && inputKey == InputKeys.MinorRight))
		{
			majorControl = FocusMajorControl(majorControl.Right);
		}
		else if (inputKey == InputKeys.MajorUp || (majorControl.MinorControls == null && inputKey == InputKeys.MinorUp))
		{
			majorControl = FocusMajorControl(majorControl.Up);
		}
		else if (inputKey == InputKeys.MajorDown || (majorControl.MinorControls == null && inputKey == InputKeys.MinorDown))
		{
			majorControl = FocusMajorControl(majorControl.Down);
		}

		// get the minor control (if any)
		ControlData minorControl = null;
		// The index can be stale if the rebuilt list is shorter, so it is range-checked.
		if (mMinorControls != null && mMinorControlIndex >= 0 && mMinorControlIndex < mMinorControls.Count)
		{
			minorControl = mMinorControls[mMinorControlIndex];
		}

		// handle minor controls
		if( minorControl != null )
		{
			// process minor controls
			if (inputKey == InputKeys.MinorLeft)
			{
				// After a major move, mMinorControls already belongs to the new major, so a minor
				// key can also move within it in the same call.
				minorControl = FocusMinorControl(minorControl.Left);
			}
			else if (inputKey == InputKeys.MinorRight)
			{
				minorControl = FocusMinorControl(minorControl.Right);
			}
			else if (inputKey == InputKeys.MinorUp)
			{
				minorControl = FocusMinorControl(minorControl.Up);
			}
			else if (inputKey == InputKeys.MinorDown)
			{
				minorControl = FocusMinorControl(minorControl.Down);
			}
		}

		// Cleared every call, so an Activate press only counts for the OnGUI pass that read it.
		mButtonPressed = null;

		// process button action
		ControlData control = (minorControl != null) ? minorControl : majorControl;
		// Focus on a scroll view with no row selected does nothing on Activate.
		if ( control.Type == ControlData.Types.Button)
		{
			// we only know how to handle buttons really
			if (inputKey == InputKeys.Activate)
			{
				mButtonPressed = control.Identifier;
			}
		}
		else if (control.Type == ControlData.Types.ScrollView)
		{
		}
	}

	/// <summary>
	/// Linear search by Identifier; returns null if the id is not in the table or
	/// DMString.IsSpecified rejects it.
	/// </summary>
	private ControlData FindMajorControl(string id)
	{
		int controlIndex = -1;
		if (DMString.IsSpecified(id))
		{
			for (int i = 0; i < mMajorControls.Length; ++i)
			{
				if (mMajorControls[i].Identifier == id)
				{
					controlIndex = i;
					break;
				}
			}
		}

		ControlData ctrl = null;
		if (controlIndex >= 0)
		{
			ctrl = mMajorControls[controlIndex];
		}

		return ctrl;
	}

	private ControlData GetMajorControl()
	{
		return mMajorControls[mMajorControlIndex];
	}

	/// <summary>
	/// An unmatched or unspecified id leaves mMajorControlIndex unchanged, so the current control
	/// is returned and refocused. Moving always resets the minor index to the first row control.
	/// </summary>
	private ControlData FocusMajorControl(string id)
	{
		if (DMString.IsSpecified(id))
		{
			for (int i = 0; i < mMajorControls.Length; ++i)
			{
				if (mMajorControls[i].Identifier == id)
				{
					mMajorControlIndex = i;
					break;
				}
			}
		}

		ControlData majorControl = mMajorControls[mMajorControlIndex];
		mMinorControls = majorControl.MinorControls;
		mMinorControlIndex = 0;
		if( mMinorControls == null )
		{
			GUI.FocusControl(majorControl.Identifier);
		}
		else if( mMinorControls.Count > 0 )
		{
			GUI.FocusControl(mMinorControls[0].Identifier);
		}

		return majorControl;
	}

	/// <summary>
	/// Returns null when there is no minor list or DMString.IsSpecified rejects the name. An
	/// unmatched name, such as the "Reset" below the last row, keeps the current index and returns
	/// the current control.
	/// </summary>
	private ControlData FocusMinorControl(string name)
	{
		ControlData minorControl = null;
		if (mMinorControls != null && DMString.IsSpecified(name))
		{
			for (int i = 0; i < mMinorControls.Count; ++i)
			{
				if (mMinorControls[i].Identifier == name)
				{
					mMinorControlIndex = i;
					break;
				}
			}
			minorControl = mMinorControls[mMinorControlIndex];
			GUI.FocusControl(minorControl.Identifier);
		}
		return minorControl;
	}

	private ControlData GetMinorControl()
	{
		ControlData minorControl = null;
		if (mMinorControls != null && mMinorControlIndex >= 0 && mMinorControlIndex < mMinorControls.Count)
		{
			minorControl = mMinorControls[mMinorControlIndex];
		}

		return minorControl;
	}

	/// <summary>
	/// Looks up an id in one major control's minor list, so the focused control only scrolls the
	/// view that owns it.
	/// </summary>
	private ControlData FindMinorControl(ControlData majorControl, string id)
	{
		ControlData ctrl = null;
		if (majorControl.MinorControls != null)
		{
			for (int i = 0; i < majorControl.MinorControls.Count; ++i)
			{
				if (majorControl.MinorControls[i].Identifier == id)
				{
					ctrl = majorControl.MinorControls[i];
					break;
				}
			}
		}

		return ctrl;
	}

	/// <summary>
	/// Scrolls so the focused row keeps one 34-pixel row of margin. Example: index 20, 3 per row,
	/// gives row 6 and y 204; with scroll 0 and a view 150 high, 204 &gt; 116, so scroll grows by
	/// 204 − 82 = 122.
	/// </summary>
	private Vector2 UpdateScrollPosition(ControlData scrollView, Vector2 scrollPos, Rect scrollSize)
	{
		ControlData minorControl = GetMinorControl();
		minorControl = minorControl != null ? FindMinorControl(scrollView, minorControl.Identifier) : null;
		if (scrollView.MinorControls != null && minorControl != null)
		{
			int index = scrollView.MinorControls.IndexOf(minorControl);

			// see if we need to reset the scroll position
			if (index >= 0)
			{
				int row = index / scrollView.RowCount;
				float height = 34;
				float y = row * height;

				// if the control is above the visible section, scroll up
				if (y < scrollPos.y + height)
				{
					// Puts the row one row below the top edge. For row 0 this gives −34.
					scrollPos.y = y - height;
				}
				// or if it's below, scroll it down
				if (y > scrollPos.y + scrollSize.height - height)
				{
					scrollPos.y += y - (scrollPos.y+ scrollSize.height - height * 2.0f);
				}
			}
		}

		return scrollPos;
	}

	/// <summary>
	/// The id names the control for GUI.FocusControl. Separating it from the text lets repeated
	/// labels such as "Remove" have unique ids.
	/// </summary>
	private bool Button(string text, string id, params GUILayoutOption[] options)
	{
		GUI.SetNextControlName(id);
		bool pressed = GUILayout.Button(text, options);

		// or handle enter key as button pressed on active controls
		pressed |= mButtonPressed != null && mButtonPressed == id;

		return pressed;
	}

	/// <summary>
	/// For fixed buttons the label is also the id, matching the identifiers in mMajorControls.
	/// </summary>
	private bool Button(string text, params GUILayoutOption[] options)
	{
		return Button(text, text, options);
	}

	/// <summary>
	/// Gathers this frame's inputs, then picks one by priority. A new press is taken at once; a
	/// held minor direction repeats every third frame; release clears the latch.
	/// </summary>
	private InputKeys UpdateInputKey()
	{
		bool[] keycodes = new bool[(int)InputKeys.Count];

		// major left
		keycodes[(int)InputKeys.MajorLeft] |= Input.GetKeyDown(KeyCode.JoystickButton10) == true;
		keycodes[(int)InputKeys.MajorLeft] |= Input.GetKeyDown(KeyCode.Z) == true;

		// major right
		keycodes[(int)InputKeys.MajorRight] |= Input.GetKeyDown(KeyCode.JoystickButton11) == true;
		keycodes[(int)InputKeys.MajorRight] |= Input.GetKeyDown(KeyCode.X) == true;

		// minor left
		keycodes[(int)InputKeys.MinorLeft] |= Input.GetAxis("Horizontal") < -0.5f;
		// The axis stays true while held, unlike GetKeyDown, which is what lets a held stick or
		// direction repeat.
		keycodes[(int)InputKeys.MinorLeft] |= Input.GetKeyDown(KeyCode.LeftArrow) == true;
		keycodes[(int)InputKeys.MinorLeft] |= Input.GetKeyDown(KeyCode.A) == true;

		// minor right
		keycodes[(int)InputKeys.MinorRight] |= Input.GetAxis("Horizontal") > 0.5f;
		keycodes[(int)InputKeys.MinorRight] |= Input.GetKeyDown(KeyCode.RightArrow) == true;
		keycodes[(int)InputKeys.MinorRight] |= Input.GetKeyDown(KeyCode.D) == true;

		// minor up
		keycodes[(int)InputKeys.MinorUp] |= Input.GetAxis("Vertical") > 0.5f;
		keycodes[(int)InputKeys.MinorUp] |= Input.GetKeyDown(KeyCode.UpArrow) == true;
		keycodes[(int)InputKeys.MinorUp] |= Input.GetKeyDown(KeyCode.W) == true;

		// minor down
		keycodes[(int)InputKeys.MinorDown] |= Input.GetAxis("Vertical") < -0.5f;
		keycodes[(int)InputKeys.MinorDown] |= Input.GetKeyDown(KeyCode.DownArrow) == true;
		keycodes[(int)InputKeys.MinorDown] |= Input.GetKeyDown(KeyCode.S) == true;

		// activate input
		keycodes[(int)InputKeys.Activate] |= Input.GetKeyDown(KeyCode.JoystickButton0) == true;
		keycodes[(int)InputKeys.Activate] |= Input.GetKeyDown(KeyCode.Space) == true;
		keycodes[(int)InputKeys.Activate] |= Input.GetKeyDown(KeyCode.Return) == true;

		// see if any keys were pressed
		bool anyKeyPressed = false;
		// A held axis keeps anyKeyPressed true, so the latch is not released while it is held.
		foreach (bool key in keycodes)
		{
			anyKeyPressed |= key;
		}

		// reset the input key
		mCurrentInput = InputKeys.None;

		// always take the first valid input
		if (mLastInput == InputKeys.None )
		{
			// iterate through the input keys until we find an active one
			mLastRepeatFrame = Time.frameCount;
			// Only the first active input in enum order is taken.
			for (int i = 0; i < (int)InputKeys.Count; ++i)
			{
				if (keycodes[i])
				{
					mCurrentInput = (InputKeys)i;
					break;
				}
			}
		}
		// check for innput repeat
		else if (mLastRepeatFrame + 2 < Time.frameCount && (mLastInput == InputKeys.MinorLeft || mLastInput == InputKeys.MinorRight || mLastInput == InputKeys.MinorUp || mLastInput == InputKeys.MinorDown))
		{
			// Only minor directions repeat. Example: last repeat at frame 10, next accepted at
			// frame 13.
			mLastRepeatFrame = Time.frameCount;
			for (int i = 0; i < (int)InputKeys.Count; ++i)
			{
				if (keycodes[i])
				{
					mCurrentInput = (InputKeys)i;
					break;
				}
			}
		}
		// if nothing was pressed, then we also want to reset the last input so we they key is retriggerable
		else if (anyKeyPressed == false)
		{
			// Only when no input is active does the latch reset, so the next press is taken at
			// once.
			mLastInput = InputKeys.None;
		}

		// we have a valid current input
		if (mCurrentInput != InputKeys.None)
		{
			// Remembers the accepted input for the repeat and latch checks on later calls.
			mLastInput = mCurrentInput;
		}

		return mCurrentInput;
	}

	private InputKeys GetInputKey()
	{
		return mCurrentInput;
	}

	/// <summary>
	/// Draws one active row and registers its three buttons as a minor row. Sets missing from
	/// mActiveAudioSet are skipped.
	/// </summary>
	private void OnGUIActiveAudioSet(AudioSet set)
	{
		int index = mActiveAudioSet.IndexOf(set);
		if (set == null || index < 0)
		{
			return;
		}

		ControlData scrollView = FindMajorControl("Active Scroll View");
		if (scrollView.MinorControls == null)
		{
			scrollView.MinorControls = new List<ControlData>();
		}

		// these are the button actions for the current set
		string removeId = "Active Remove " + scrollView.MinorControls.Count;
		// Ids include the running control count, so they stay unique. Example: the second row gets
		// Remove 3, Play 4 and Stop 5.
		string playId = "Active Play " + (scrollView.MinorControls.Count + 1);
		string stopId = "Active Stop " + (scrollView.MinorControls.Count + 2);
		AddMinorControlRow(scrollView, removeId, playId, stopId);

		GUILayout.BeginHorizontal();
		GUILayout.Label(set.name, GUILayout.Height(ScrollButtonHeight));
		GUILayout.FlexibleSpace();

		// Shows how many instances AudioSetManager reports for the set; the label is blank at
		// zero.
		int activeCount = AudioSetManager.Instance.GetActiveCount(set);
		GUILayout.Label(activeCount > 0 ? "Active " + activeCount : string.Empty, GUILayout.Width(80), GUILayout.Height(ScrollButtonHeight));

		// we have to guard the remove button to make sure we don't remove self play when its playing
		GUI.enabled = CanRemoveAudioSet(set);
		// GUI.enabled greys out the buttons drawn after it, so it is restored to true after each
		// guarded button.
		if (Button("Remove", removeId, GUILayout.Width(70), GUILayout.Height(ScrollButtonHeight)))
		{
			RemoveAudioSet(set);
		}
		GUI.enabled = true;

		// we always want play button active
		if (Button("Play", playId, GUILayout.Width(70), GUILayout.Height(ScrollButtonHeight)))
		{
			// reset instances
			ResetInstances();
			// start the next instance
			AudioSetInstance inst = set.Play(gameObject);
			// add the instance to our tracker
			AddAudioSetInstance(set, inst);
			// track the last played info
			mLastPlayedName = set.LastPlayedName;
			// The clip is read from the new instance's source, and the stream definition is looked
			// up by the last played name.
			mLastClip = (inst != null && inst.Source != null) ? inst.Source.clip : null;
			mLastStreamDef = DefinitionManager.Get<AudioStreamDef>(mLastPlayedName);
		}

		// we're target based, so we can only stop the audio set if it's active
		AudioSetInstance instance = GetAudioSetInstance(set);
		// Stop is enabled only when this preview's tracked instance for the set is active.
		GUI.enabled = instance != null && instance.IsActive;
		if (Button("Stop", stopId, GUILayout.Width(70), GUILayout.Height(ScrollButtonHeight)))
		{
			set.StopAll();
		}
		GUI.enabled = true;

		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws one selection row with two minor controls. Exactly one of Remove and Add is enabled,
	/// depending on whether the set is active.
	/// </summary>
	private void OnGUISelectAudioSet(AudioSet set)
	{
		if (set == null)
		{
			return;
		}

		ControlData scrollView = FindMajorControl("Select Scroll View");
		if (scrollView.MinorControls == null)
		{
			scrollView.MinorControls = new List<ControlData>();
		}

		string removeId = "Select Remove " + scrollView.MinorControls.Count;
		string addId = "Select Add " + (scrollView.MinorControls.Count + 1);
		AddMinorControlRow(scrollView, removeId, addId);

		GUILayout.BeginHorizontal();
		GUILayout.Label(set.name, GUILayout.Height(ScrollButtonHeight));
		GUILayout.FlexibleSpace();

		// check if set is active
		bool active = AudioSetActive(set);

		GUI.enabled = active;
		if (Button("Remove", removeId, GUILayout.Width(70), GUILayout.Height(ScrollButtonHeight)))
		{
			RemoveAudioSet(set);
		}
		GUI.enabled = !active;
		if (Button("Add", addId, GUILayout.Width(70), GUILayout.Height(ScrollButtonHeight)))
		{
			AddAudioSet(set);
		}
		GUI.enabled = true;
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Appends a row and links its vertical neighbours. When the list holds at least one row of the
	/// same length, each control in the last row gets Down pointing to the same column here, and
	/// the new control gets Up pointing back.
	/// </summary>
	private void AddMinorControlRow(ControlData majorControl, params string[] ids)
	{
		if(majorControl.MinorControls == null)
		{
			majorControl.MinorControls = new List<ControlData>();
		}

		// track the row count for scrolling calculations
		majorControl.RowCount = ids.Length;

		// we need to track if there are previous items on the last
		// row so we can set the downs correctly
		string[] downIds = new string[ids.Length];
		// Assumes all rows have the same length. Example: adding a second row of 3 links indices
		// 0, 1 and 2 to the new ids.
		if( majorControl.MinorControls.Count >= ids.Length)
		{
			for (int i = 0; i < ids.Length; ++i)
			{
				int index = majorControl.MinorControls.Count - ids.Length + i;
				downIds[i] = majorControl.MinorControls[index].Identifier;
				majorControl.MinorControls[index].Down = ids[i];
			}
		}

		// create the rows
		for (int i = 0; i < ids.Length; ++i)
		{
			// Down is "Reset" until a later row overwrites it. On the last row, "Reset" matches no
			// minor id, so Down stays put.
			majorControl.MinorControls.Add(new ControlData()
			{
				Identifier = ids[i],
				Left = i > 0 ? ids[i-1] : null,
				Right = i < ids.Length - 1 ? ids[i+1] : null,
				Up = downIds[i],
				Down = "Reset",
			});
		}
	}

	/// <summary>
	/// Duplicates are ignored, so a set appears only once in the active list.
	/// </summary>
	private void AddAudioSet(AudioSet set)
	{
		if (!mActiveAudioSet.Contains(set))
		{
			mActiveAudioSet.Add(set);
		}
	}

	/// <summary>
	/// Only queues the set; OnGUI removes it after layout.
	/// </summary>
	private void RemoveAudioSet(AudioSet set)
	{
		mRemoveAudioSet.Add(set);
	}

	/// <summary>
	/// Copies to an array so queuing never touches the list being enumerated.
	/// </summary>
	private void ResetActive()
	{
		AudioSet[] sets = mActiveAudioSet.ToArray();
		foreach (AudioSet set in sets)
		{
			RemoveAudioSet(set);
		}
	}

	private bool CanRemoveAudioSet(AudioSet set)
	{
		return true;
	}

	private bool AudioSetActive(AudioSet set)
	{
		foreach (AudioSet compSet in mActiveAudioSet)
		{
			if (set == compSet)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when any active set's AudioStreams array contains the stream's Identifier.
	/// </summary>
	private bool StreamActive(AudioStreamDef stream)
	{
		foreach (AudioSet set in mActiveAudioSet)
		{
			if (set.AudioStreams != null && System.Array.IndexOf(set.AudioStreams, stream.Identifier) >= 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Finished instances are reset and their slots set to null; playing ones are kept.
	/// </summary>
	private void ResetInstances()
	{
		// reset the non active instances
		AudioSetInstance[] instList = mActiveInstances.ToArray();
		foreach (AudioSetInstance inst in instList)
		{
			if (inst != null && !inst.IsActive)
			{
				inst.Reset();
				int index = mActiveInstances.IndexOf(inst);
				// The slot is set to null rather than removed, which keeps indices aligned with
				// mActiveAudioSet.
				mActiveInstances[index] = null;
			}
		}
	}

	private void AddAudioSetInstance(AudioSet set, AudioSetInstance instance)
	{
		int index = mActiveAudioSet.IndexOf(set);
		if (index >= 0)
		{
			// Pads with nulls so the set's index exists. Example: index 2 on an empty list adds
			// three nulls.
			while (mActiveInstances.Count <= index)
			{
				mActiveInstances.Add(null);
			}
			mActiveInstances[index] = instance;
		}
	}

	/// <summary>
	/// Returns null when the set is not active or has no instance slot yet.
	/// </summary>
	private AudioSetInstance GetAudioSetInstance(AudioSet set)
	{
		int index = mActiveAudioSet.IndexOf(set);
		if (index >= 0 && index < mActiveInstances.Count)
		{
			return mActiveInstances[index];
		}

		return null;
	}

	/// <summary>
	/// Null slots left by ResetInstances or padding are skipped.
	/// </summary>
	private bool IsAnyInstancePlaying()
	{
		AudioSetInstance[] instances = mActiveInstances.ToArray();
		foreach (AudioSetInstance inst in instances)
		{
			if (inst != null && inst.IsActive)
			{
				return true;
			}
		}

		return false;
	}
}
