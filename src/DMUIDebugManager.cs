using System;
using System.Collections.Generic;

using UnityEngine;

using HutongGames.PlayMaker;


/// <summary>
/// DMUI Debug manager. A singleton class that can be used to display debug DMUI elements.
/// It's probably best to create a game object, add a DMUIDebugManager to it, then edit the
/// 'Show on Start' array to populate the name of any elements you want to start on and ensure
/// they get loaded early and stay loaded.
/// 
/// Various methods are provided as well that can display elements, hide them or query them to determine
/// if they are being displayed.
/// 
/// </summary>
public class DMUIDebugManager : SingletonMonoBehaviour<DMUIDebugManager> 
{
	// Elements to show upon awake.
	public string[] showOnStart ;
	
	// The current list of registered debug elements.
	private Dictionary<string, DebugReference> _references = new Dictionary<string, DebugReference>();
	
	
	// Simple structure that ties a label to a path to an element.
	private class DebugReference 
	{
		public string label ;
		public string path ;
		public DMUIElement element;
		
		/// <summary>
		/// Derived from the element each time, so an element hidden outside this manager also
		/// reports false; false until the label is first shown.
		/// </summary>
		public bool showing 
		{
			get
			{
				return element != null && element.showing;
			}
		}
	}

	/// <summary>
	/// Gets an array of the labels of every diebug element registered
	/// </summary>
	/// <value>
	/// The labels currently registered.
	/// </value>
	public string[] labels {
		get
		{
			// A copy, so callers cannot change the registry through it; the order follows the
			// dictionary and is not guaranteed.
			string[] labels = new string[_references.Count];
			_references.Keys.CopyTo(labels, 0);
			return labels;
		}
	}

	private void Start()
	{
		if (showOnStart != null) 
		{
			// Names not yet registered are skipped here; RegisterDebugElement shows them when they
			// register later.
			foreach (string name in showOnStart) 
			{
				ShowDebugElement( name );
			}
		}
	}
	
	/// <summary>
	/// Registers an debug panel with the debug manager.
	/// You can then use the label provided to call various methods on this manager like ShowDebugElement, HideDebugElement, etc.
	/// </summary>
	/// <param name="label">The label to use when accessing the panel elsewhere.</param>
	/// <param name="path">The true path that identifies this panel. This is how it is passed to the UIManager.</param>
	public void RegisterDebugElement( string label, string path ) 
	{
		DebugReference reference = new DebugReference();
		reference.label = label ;
		reference.path = path ;
		
		// Registering a label again replaces its entry and drops the stored element without hiding
		// it.
		_references[label] = reference ;
		
		if (showOnStart != null && Array.IndexOf(showOnStart, label) >= 0) 
		{
			ShowDebugElement( label );
		}
	}

	/// <summary>
	/// Shows a debug element.
	/// </summary>
	/// <param name="label">The label the element was registerd with.</param>
	/// <returns>Returns the element placed on the UI stack. Null if the label was not recognized.</returns>
	public DMUIElement ShowDebugElement( string label )
	{
		// Dictionary lookups throw on a null label, so every method here needs a non-null label.
		if (_references.ContainsKey(label))
		{
			DebugReference reference = _references[label] ;
			// Showing again overwrites the stored element with whatever the manager returns this
			// time.
			reference.element = DMUIManager.instance.Show( reference.path );
			return reference.element ;
		}
		else
		{
			return null ;
		}
	}
	
	/// <summary>
	/// Hides a debug element that has been shown.
	/// </summary>
	/// <param name="label">The label the element was registerd with.</param>
	public void HideDebugElement( string label ) 
	{
		if (_references.ContainsKey(label))
		{
			DebugReference reference = _references[label] ;
			// The element reference is kept; showing goes false through the element itself.
			DMUIManager.instance.Hide( reference.path );
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether the dext element is being shown.
	/// </summary>
	/// <param name="label">The label the element was registerd with.</param>
	/// <returns>
	/// True if the element has been shown and has not yet been hidden, false otherwise.
	/// </returns>
	public bool IsShowingDebugElement( string label )
	{
		if (_references.ContainsKey(label))
		{
			DebugReference reference = _references[label] ;
			return reference.showing ;
		}
		else
		{
			return false ;
		}
	}
}
