using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds notes typed in the editor for a scene; there is no runtime behaviour.
/// </summary>
public class FX_SceneFeedback : MonoBehaviour
{
	//*** FEEDBACK ***************************************************************
	
	// Input comments in the editor for every scene	
	[System.Serializable]
	public class FeedbackMessage
	{
		public string author;		// Author of the message
		public string encodedDate;	// Date of the message (not in string format, to make it easier to sort)
		public string message;		// The actual message		
	}
	
	/// <summary>
	/// Array and list hold the same message type, and Unity serializes both.
	/// </summary>
	public FeedbackMessage[] commentsArray;

	public List<FeedbackMessage> commentsList = new List<FeedbackMessage>();
	
	public string author = "Author"; // Name of the Author
}
