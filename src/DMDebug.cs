using UnityEngine;

/// <summary>
/// Debug ray and box drawing plus log helpers that count messages even when output is silenced.
/// </summary>
public class DMDebug
{
	public enum LogModes
	{
		Normal,
		Silent
	}
	
	/// <summary>
	/// Length of the coloured tip drawn past each axis.
	/// </summary>
	public const float TransformTipSize = 0.1f;
	

	//-------------
	//- Variables -
	//-------------
	
	public static LogModes LogMode { get; set; }    // Specify if the Log functions are silent
	/// <summary>
	/// Counters rise in both log modes. Silent only suppresses console output.
	/// </summary>
	public static int LogInfoCount { get; private set; }    // Number of Log messages since last ResetLogCounters
	public static int LogWarningCount { get; private set; } // Number of LogWarroning messages since last ResetLogCounters
	public static int LogErrorCount { get; private set; }   // Number of LogError messages since last ResetLogCounters
	
	//
	// Summary:
	//   Draws a transform using three rays at position and with forward, right, and up
	//
    public static void DrawTransform(Vector3 position, Vector3 forward, Vector3 right, Vector3 up, float size)
	{	
	    // Axis colours: forward is blue, right is red, up is green.
	    Debug.DrawRay(position, forward * size, Color.blue);
	    Debug.DrawRay(position, right * size, Color.red);
	    Debug.DrawRay(position, up * size, Color.green);
	}
	
	//
	// Summary:
	//   Draws a transform using three rays at position and with forward, right, and up with a color, specifies how long the ray survives
	//
	public static void DrawTransform(Vector3 position, Vector3 forward, Vector3 right, Vector3 up, float size, Color col, float duration)
	{
        // Each shaft is drawn in col, then a fixed-length tip in the axis colour is added beyond
        // its end to tell the axes apart.
        Debug.DrawRay(position, forward * size, col, duration); 
        Debug.DrawRay(position + (forward * size), forward * TransformTipSize, Color.blue, duration);
        
        Debug.DrawRay(position, right * size, col, duration); 
        Debug.DrawRay(position + (right * size), right * TransformTipSize, Color.red, duration);
        
        Debug.DrawRay(position, up * size, col, duration); 
        Debug.DrawRay(position + (up * size), up * TransformTipSize, Color.green, duration);
	}
	
	//
	// Summary:
	//   Draws a transform using three rays at position and with forward, right, and up with a color
	//
	public static void DrawTransform(Vector3 position, Vector3 forward, Vector3 right, Vector3 up, float size, Color col)
	{
		// A duration of 0 draws the rays for a single frame.
		DrawTransform(position, forward, right, up, size, col, 0.0f);
	}

	//
	// Summary:
	//   Draws a transform using three rays
	//
	public static void DrawTransform(Transform transform, float size)
	{
		// Unity's null check also skips destroyed transforms.
		if (transform)
		{
			DrawTransform(transform.position, transform.forward, transform.right, transform.up, size);	
		}
	}
	
	//
	// Summary:
	//   Draws an axis-alinged transform with the postion offset
	//
	public static void DrawTransform(Vector3 position, float size)
	{
		DrawTransform(position, Vector3.forward, Vector3.right, Vector3.up, size);
	}

	//
	// Summary:
	//   Draws a transform with a rotation using three rays
	//
	public static void DrawTransform(Vector3 position, Quaternion rotation, float size)
	{
		// The rotation is applied to the world axes to get the local forward, right and up.
		DrawTransform(position, rotation*Vector3.forward, rotation*Vector3.right, rotation*Vector3.up, size);
	}

	//
	// Summary:
	//   Draws a transform using three rays with a color
	//
	public static void DrawTransform(Transform transform, float size, Color col, float duration)
	{
		if (transform)
		{
			DrawTransform(transform.position, transform.forward, transform.right, transform.up, size, col, duration);	
		}
	}
	
	//
	// Summary:
	//   Draws a transform using three rays with a color
	//
	public static void DrawTransform(Transform transform, float size, Color col)
	{
		if (transform)
		{
			DrawTransform(transform.position, transform.forward, transform.right, transform.up, size, col);	
		}
	}

	//
	// Summary:
	//   Draws an axis-alinged transform with the postion offset and with a color 
	//
	public static void DrawTransform(Vector3 position, float size, Color col)
	{
		DrawTransform(position, Vector3.forward, Vector3.right, Vector3.up, size, col);
	}
	
	//
	// Summary:
	//   Draws a transform with a rotation using three rays and with a color
	//
	public static void DrawTransform(Vector3 position, Quaternion rotation, float size, Color col)
	{
		DrawTransform(position, rotation*Vector3.forward, rotation*Vector3.right, rotation*Vector3.up, size, col);
	}
	
	//
	// Summary:
	//   Draws bounds made up of twelve line segments in the shape of a box with a color
	//
	public static void DrawBounds(Bounds bounds, Color col, float duration)
	{
        // Three edges leave the min corner, three leave the max corner, and the remaining six are
        // drawn below.
        Debug.DrawLine(bounds.min, new Vector3(bounds.min.x, bounds.min.y, bounds.max.z), col, duration);
        Debug.DrawLine(bounds.min, new Vector3(bounds.min.x, bounds.max.y, bounds.min.z), col, duration);
        Debug.DrawLine(bounds.min, new Vector3(bounds.max.x, bounds.min.y, bounds.min.z), col, duration);

        Debug.DrawLine(bounds.max, new Vector3(bounds.max.x, bounds.max.y, bounds.min.z), col, duration);
        Debug.DrawLine(bounds.max, new Vector3(bounds.max.x, bounds.min.y, bounds.max.z), col, duration);
        Debug.DrawLine(bounds.max, new Vector3(bounds.min.x, bounds.max.y, bounds.max.z), col, duration);

        // These two are the other pair of opposite corners, each starting two more edges.
        Vector3 cornerA = new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
        Vector3 cornerB = new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);

        Debug.DrawLine(cornerA, new Vector3(bounds.max.x, cornerA.y, cornerA.z), col, duration);
        Debug.DrawLine(cornerA, new Vector3(cornerA.x, cornerA.y, bounds.max.z), col, duration);

        Debug.DrawLine(cornerB, new Vector3(bounds.min.x, cornerB.y, cornerB.z), col, duration);
        Debug.DrawLine(cornerB, new Vector3(cornerB.x, cornerB.y, bounds.min.z), col, duration);

        // The last two vertical edges, not touched by any corner above.
        Debug.DrawLine(new Vector3(bounds.max.x, bounds.max.y, bounds.min.z), new Vector3(bounds.max.x, bounds.min.y, bounds.min.z), col, duration);
        Debug.DrawLine(new Vector3(bounds.min.x, bounds.max.y, bounds.max.z), new Vector3(bounds.min.x, bounds.min.y, bounds.max.z), col, duration);
	}

	//
	// Summary:
	//   Draws bounds made up of twelve line segments in the shape of a box with a color
	//
	public static void DrawBounds(Bounds bounds, Color col)
	{
		DrawBounds(bounds, col, 0.0f);
	}
	
	//---------------
	// Log functions
	
	//
	// Summary:
	//   Checks that a object is not null
	//
	public static bool ValidateObject(object obj, string format, params object[] args)
	{
		// Returns true for a non-null obj. A null obj is reported through LogError with the given
		// format.
		if(obj == null)
		{
			LogErrorCount++;
		
			if(LogMode == LogModes.Normal)
				LogError(format, args);
		}
		
		return obj != null;
	}

	//
	// Summary:
	//   Log a debug message to the console
	//
	public static void Log(string format, params object[] args) 
	{
		LogInfoCount++;
		
		// string.Format runs only in Normal mode, so bad format strings surface only there.
		if(LogMode == LogModes.Normal)
			Debug.Log(string.Format(format, args));
	}

	//
	// Summary:
	//   Log a debug warning message to the console
	//
	public static void LogWarning(string format, params object[] args)
	{
		LogWarningCount++;
		
		if(LogMode == LogModes.Normal)
			Debug.LogWarning(string.Format(format, args));
	}

	//
	// Summary:
	//   Log a debug error message to the console
	//
	public static void LogError(string format, params object[] args)
	{
		LogErrorCount++;
		
		if(LogMode == LogModes.Normal)
			Debug.LogError(string.Format(format, args));
	}

	//--------------	
	// Other Utils

	//
	// Summary:
	//   Get the full path of a game object within the hierarchy
	//
	public static string FullPath(GameObject go)
	{
		// Builds the path from the root down, for example "Root/Child/Leaf".
		if(go.transform.parent != null)
			return FullPath(go.transform.parent.gameObject) + "/" + go.name;
		else
			return go.name;
	}
	
	//
	// Summary:
	//   Get the full path of a component within the hierarchy
	//
	public static string FullPath(Component go)
	{
		// Uses the name of the component's game object. Component names are not included.
		if(go.transform.parent != null)
			return FullPath(go.transform.parent.gameObject) + "/" + go.gameObject.name;
		else
			return go.gameObject.name;
	}

	//
	// Summary:
	//   Get the partial path of a component within the hierarchy relative to end
	//
	public static string RelativePath(Component start, Component end)
	{

		// A null end gives the full path up to the root.
		return RelativePath(start.gameObject, end != null ? end.gameObject : null);
	}

	//
	// Summary:
	//   Get the partial path of a game object within the hierarchy relative to end.
	//
	public static string RelativePath(GameObject start, GameObject end)
	{
		// Stops below end without including its name, so start A/B/C with end A gives "B/C". If
		// end is not an ancestor, the result is the full path.
		if(start.transform.parent != null && start.transform.parent.gameObject != end)
			return RelativePath(start.transform.parent.gameObject, end) + "/" + start.gameObject.name;
		else
			return start.gameObject.name;
	}
    
    // Reset the counter for the Log functions
    public static void ResetLogCounters()
    {
        // All three counters are cleared together, so counts always cover the same span.
        LogInfoCount = 0;
        LogWarningCount = 0;
        LogErrorCount = 0;
    }

	//
	// / Start a named timer
	//
	[System.Diagnostics.Conditional("TIME_PROFILING")]
	public static void StartTimer( string location )
	{
	}

	//
	// / Stop a named timer
	//
	[System.Diagnostics.Conditional("TIME_PROFILING")]
	public static void StopTimer( string location )
	{
	}
}
