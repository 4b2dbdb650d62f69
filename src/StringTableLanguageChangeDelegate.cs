using UnityEngine;

/// <summary>
/// Called after the string table has loaded the strings of a new language.
/// </summary>
public delegate void StringTableLanguageChangeDelegate(SystemLanguage language);
