/*
 * Records every Unity log message into arrays of 50 entries and shows the most recent ones in a
 * UILabel. HandleLog is subscribed in Awake and removed in OnDestroy. It stores each message in
 * the batch that GetCurrentEntryBatch returns. UpdateLabel runs in both Update and LateUpdate and
 * rebuilds the label text only when a new entry has arrived. Without a label, OnGUI shows just the
 * last message. Commands are handled separately: RegisterCommand binds a first word to a callback,
 * and Process dispatches a typed line by that word.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public delegate void DebugConsoleCommand(string commandName, string commandText);

public class DebugConsole : SingletonMonoBehaviour<DebugConsole>
{
	struct LogEntry
	{
		public LogType type;
		public string logString;
		public string stackTrace;

		public void Set(LogType type, string logString, string stackTrace)
		{
			this.type = type;
			this.logString = logString;
			this.stackTrace = stackTrace;
		}
	}

	public const int ENTRY_BATCH_SIZE = 50;

	private const int MAX_LOG_CHARACTERS = 2000;
	private const int MAX_LOG_LINE_CHARACTERS = 200;

	private Dictionary<string, DebugConsoleCommand> _commands = new Dictionary<string, DebugConsoleCommand>();

	public UILabel label;

	private List<LogEntry[]> _entryBatches;
	private LogEntry[] _currentEntryBatch;
	/// <summary>
	/// Starts at -1 rather than 0 so the first UpdateLabel call renders even though no entry exists
	/// yet.
	/// </summary>
	private int _lastEntryIndexRendered = -1;
	private int _nextEntryIndex;

	private Vector2 _scrollPosition;
	private string _lastLogString = string.Empty;

	private StringBuilder _logBuffer = new StringBuilder();

	protected override bool persistent { get { return true; } }

	protected override void Awake()
	{
		base.Awake();

		_entryBatches = new List<LogEntry[]>();
		_nextEntryIndex = 0;
		_currentEntryBatch = null;

		Application.logMessageReceived += HandleLog;
	}

	protected override void OnDestroy()
	{
		Application.logMessageReceived -= HandleLog;
		base.OnDestroy();
	}

	public void RegisterCommand(string commandName, DebugConsoleCommand callback)
	{
		// A duplicate name replaces the earlier callback.
		_commands[commandName] = callback;
	}
	
	public void Process(string line)
	{
		// Splits only at the first space, so "spawn enemy 3" calls the "spawn" callback with
		// "enemy 3"; unknown first words are ignored.
		string[] split = line.Split(new char[] { ' ' }, 2);
		string firstWord = split[0];
		
		if (_commands.ContainsKey(firstWord))
		{
			DebugConsoleCommand command = _commands[firstWord];
			string otherText = split.Length > 1 ? split[1] : string.Empty;
			command(firstWord, otherText);
		}
	}

	void UpdateLabel()
	{
		// Skips the rebuild when no entry has been added since the last render, so the LateUpdate
		// call usually does nothing.
		if (_lastEntryIndexRendered == _nextEntryIndex)
			return;

		_lastEntryIndexRendered = _nextEntryIndex;

		_logBuffer.Length = 0;

		bool logFull = false;
		for (int i = _entryBatches.Count - 1; i >= 0 && !logFull; --i)
		{
			bool isCurrentBatch = (i == _entryBatches.Count-1);
			LogEntry[] batch = _entryBatches[i];

			// Only the newest batch is partly filled; every older batch holds exactly 50 entries.
			int itemCount = isCurrentBatch ? _nextEntryIndex : ENTRY_BATCH_SIZE;

			for (int j = itemCount - 1; j >= 0; --j)
			{
				LogEntry entry = batch[j];
				string entryLog = entry.logString;

				int indexOfPassiveAggressiveNewline = entryLog.IndexOf('\n');
				// Keeps only the text before the first newline of a multi-line message.
				if (indexOfPassiveAggressiveNewline > 0)
					entryLog = entryLog.Substring(0, indexOfPassiveAggressiveNewline - 1);

				if (entryLog.Length > MAX_LOG_LINE_CHARACTERS)
					entryLog = entryLog.Substring(0, MAX_LOG_LINE_CHARACTERS);

				// Entries are visited newest first, so prepending each one leaves the text in
				// chronological order.
				_logBuffer.Insert(0, '\n');
				_logBuffer.Insert(0, entryLog);

				// Stops after the entry that crossed 2000 characters, so the text can exceed that
				// by up to one line.
				if (_logBuffer.Length > MAX_LOG_CHARACTERS)
				{
					logFull = true;
					break;
				}
			}
		}

		if (label != null)
			label.text = _logBuffer.ToString();
	}

	void Update()
	{
		UpdateLabel();
	}

	void LateUpdate()
	{
		UpdateLabel();
	}

	void OnGUI()
	{
		if (label != null)
			return;

		GUILayout.Label(_lastLogString.Substring(0, Mathf.Min(_lastLogString.Length, 100)));
	}

	private LogEntry[] GetCurrentEntryBatch()
	{
		// Allocates a batch on the first log and whenever the current one is full; batches are
		// never removed.
		if (_currentEntryBatch == null || _nextEntryIndex >= ENTRY_BATCH_SIZE)
		{
			_currentEntryBatch = new LogEntry[ENTRY_BATCH_SIZE];
			_entryBatches.Add(_currentEntryBatch);
			_nextEntryIndex = 0;
		}

		return _currentEntryBatch;
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		LogEntry[] batch = GetCurrentEntryBatch();
		batch[_nextEntryIndex].Set(type, logString, stackTrace);
		_nextEntryIndex++;

		_scrollPosition.y = float.MaxValue;

		_lastLogString = logString;
	}
}
