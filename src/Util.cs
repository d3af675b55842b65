/*
 * Reads mouse buttons together with keyboard modifiers so that a single button can stand in for
 * the others. Control plus left acts as right-click, and Shift plus left acts as middle-click.
 */
using UnityEngine;

public static class Util {
    /// <summary>
    /// Excluding both modifiers stops a modified left press from also counting as a plain left
    /// click.
    /// </summary>
    public static bool LeftClick { get { return Input.GetMouseButton (0) && !ControlKey && !ShiftKey; } }
	public static bool LeftClickDown { get { return Input.GetMouseButtonDown (0) && !ControlKey && !ShiftKey; } }
	public static bool LeftClickUp { get { return Input.GetMouseButtonUp (0) && !ControlKey && !ShiftKey; } }
    public static bool RightClick { get { return Input.GetMouseButton (1) || (Input.GetMouseButton (0) && ControlKey); } }
	public static bool RightClickDown { get { return Input.GetMouseButtonDown (1) || (Input.GetMouseButtonDown (0) && ControlKey); } }
	public static bool RightClickUp { get { return Input.GetMouseButtonUp (1) || (Input.GetMouseButtonUp (0) && ControlKey); } }
    public static bool MiddleClick { get { return Input.GetMouseButton (2) || (Input.GetMouseButton (0) && ShiftKey); } }
	public static bool MiddleClickDown { get { return Input.GetMouseButtonDown (2) || (Input.GetMouseButtonDown (0) && ShiftKey); } }
	public static bool MiddleClickUp { get { return Input.GetMouseButtonUp (2) || (Input.GetMouseButtonUp (0) && ShiftKey); } }
    
    /// <summary>
    /// Either the left or right key counts.
    /// </summary>
    public static bool ControlKey { get { return Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl); } }
    public static bool ShiftKey { get { return Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift); } }
}
