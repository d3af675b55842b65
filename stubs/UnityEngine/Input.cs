// A stand-in for the Unity engine: keyboard and mouse input, driven by the host instead of a device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keys, mouse buttons, the mouse position and the named axes and buttons of the input settings.
	/// The host sets them between frames; a tap holds a key or button down for one frame.
	/// </summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		private static readonly List<KeyCode> _down = new List<KeyCode>();
		private static readonly List<KeyCode> _tapped = new List<KeyCode>();

		private static readonly bool[] _mouseHeld = new bool[3];
		private static readonly bool[] _mouseDown = new bool[3];
		private static readonly bool[] _mouseUp = new bool[3];
		private static readonly bool[] _mouseTapped = new bool[3];

		private static readonly Dictionary<string, List<KeyCode[]>> _axes = new Dictionary<string, List<KeyCode[]>>();
		private static readonly Dictionary<string, List<KeyCode>> _buttons = new Dictionary<string, List<KeyCode>>();

		/// <summary>The mouse position in screen pixels (y up from the bottom).</summary>
		public static Vector3 mousePosition { get; private set; }

		/// <summary>Whether the key is held down.</summary>
		public static bool GetKey(KeyCode key)
		{
			return _held.Contains(key);
		}

		/// <summary>Whether the key went down this frame.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return _down.Contains(key);
		}

		/// <summary>Whether the mouse button is held down (0 left, 1 right, 2 middle).</summary>
		public static bool GetMouseButton(int button)
		{
			return _mouseHeld[button];
		}

		/// <summary>Whether the mouse button went down this frame.</summary>
		public static bool GetMouseButtonDown(int button)
		{
			return _mouseDown[button];
		}

		/// <summary>Whether the mouse button went up this frame.</summary>
		public static bool GetMouseButtonUp(int button)
		{
			return _mouseUp[button];
		}

		/// <summary>
		/// The value of a named axis: -1 while its negative key is held, 1 for its positive key, 0 for
		/// both or none; of several entries with that name, the one furthest from 0.
		/// </summary>
		public static float GetAxisRaw(string axisName)
		{
			float value = 0;
			foreach (var keys in Axis(axisName))
			{
				float v = (GetKey(keys[1]) ? 1 : 0) - (GetKey(keys[0]) ? 1 : 0);
				if (Mathf.Abs(v) > Mathf.Abs(value))
					value = v;
			}
			return value;
		}

		/// <summary>Whether a key of the named button went down this frame.</summary>
		public static bool GetButtonDown(string buttonName)
		{
			List<KeyCode> keys;
			if (!_buttons.TryGetValue(buttonName, out keys))
				throw new ArgumentException("Input Button " + buttonName + " is not setup.");
			return keys.Exists(GetKeyDown);
		}

		private static List<KeyCode[]> Axis(string axisName)
		{
			List<KeyCode[]> entries;
			if (!_axes.TryGetValue(axisName, out entries))
				throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			return entries;
		}

		// Host API

		/// <summary>Presses (down) or releases a key from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && _held.Add(key))
				_down.Add(key);
			else if (!down)
				_held.Remove(key);
		}

		/// <summary>Holds a key down for the next frame only (GetKeyDown that frame).</summary>
		public static void TapKey(KeyCode key)
		{
			SetKey(key, true);
			_tapped.Add(key);
		}

		/// <summary>Presses (down) or releases a mouse button from the next frame on.</summary>
		public static void SetMouseButton(int button, bool down)
		{
			if (down != _mouseHeld[button])
			{
				_mouseHeld[button] = down;
				if (down)
					_mouseDown[button] = true;
				else
					_mouseUp[button] = true;
			}
		}

		/// <summary>Holds a mouse button down for the next frame only.</summary>
		public static void TapMouseButton(int button)
		{
			SetMouseButton(button, true);
			_mouseTapped[button] = true;
		}

		/// <summary>Moves the mouse to a screen point (pixels, y up from the bottom).</summary>
		public static void SetMousePosition(Vector3 screen)
		{
			mousePosition = screen;
		}

		/// <summary>Adds an entry for a named axis to the input settings.</summary>
		public static void SetAxis(string name, KeyCode negative, KeyCode positive)
		{
			if (!_axes.ContainsKey(name))
				_axes[name] = new List<KeyCode[]>();
			_axes[name].Add(new[] { negative, positive });
		}

		/// <summary>Adds a key for a named button to the input settings.</summary>
		public static void SetButton(string name, KeyCode key)
		{
			if (!_buttons.ContainsKey(name))
				_buttons[name] = new List<KeyCode>();
			_buttons[name].Add(key);
		}

		/// <summary>The keys that went down this frame, in the order they were pressed.</summary>
		internal static IList<KeyCode> KeysDown
		{
			get { return _down; }
		}

		/// <summary>Ends a frame: clears its down and up flags and releases its taps.</summary>
		internal static void EndFrame()
		{
			_down.Clear();
			foreach (var key in _tapped)
				SetKey(key, false);
			_tapped.Clear();
			for (int i = 0; i < _mouseHeld.Length; i++)
			{
				_mouseDown[i] = false;
				_mouseUp[i] = false;
				if (_mouseTapped[i])
					SetMouseButton(i, false);
				_mouseTapped[i] = false;
			}
		}
	}
}
