// A stand-in for the Unity engine: the IMGUI event and the key codes the game's scripts and the host use.

namespace UnityEngine
{
	/// <summary>The kind of an IMGUI event (the values Unity gives them).</summary>
	public enum EventType
	{
		KeyDown = 4,
		Repaint = 7,
		Layout = 8,

		/// <summary>The old name of <see cref="KeyDown"/>.</summary>
		keyDown = 4,
	}

	/// <summary>A key or mouse button (the values Unity gives them).</summary>
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Equals = 61,
		A = 97, D = 100, E, F,
		P = 112, Q, R, S,
		U = 117, W = 119, Y = 121, Z,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2, F3, F4,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
	}

	/// <summary>The IMGUI event being processed by OnGUI.</summary>
	public class Event
	{
		/// <summary>The event of the GUI pass now running; null outside OnGUI.</summary>
		public static Event current { get; internal set; }

		public EventType type { get; internal set; }

		public KeyCode keyCode { get; internal set; }

		/// <summary>The mouse position in GUI coordinates (y down from the top of the screen).</summary>
		public Vector2 mousePosition { get; internal set; }
	}
}
