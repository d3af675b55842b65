// A stand-in for the Unity engine: immediate-mode GUI laid out in plain stacked rects. It records
// what each frame draws and takes clicks and typed text from the host instead of a mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Controls placed at a given rect, the GUI state, and the host's view of the screen.</summary>
	public static class GUI
	{
		/// <summary>A control drawn in a frame's Repaint pass.</summary>
		public class DrawnControl
		{
			/// <summary>Button, Toggle, Label, TextField, Box or Texture.</summary>
			public string Kind;

			/// <summary>The control's text, or its texture's name.</summary>
			public string Text;

			public bool Enabled;
			public Rect Rect;
		}

		private static List<DrawnControl> _drawing = new List<DrawnControl>();
		private static readonly List<string> _queuedClicks = new List<string>();
		private static readonly List<KeyValuePair<string, string>> _queuedTexts = new List<KeyValuePair<string, string>>();
		private static List<string> _clicks = new List<string>();
		private static List<KeyValuePair<string, string>> _texts = new List<KeyValuePair<string, string>>();

		/// <summary>Whether controls react to input; reset to true for each GUI pass.</summary>
		public static bool enabled { get; set; }

		/// <summary>The tint of the controls; reset to white for each GUI pass.</summary>
		public static Color color { get; set; }

		/// <summary>The controls drawn in the last frame, in drawing order.</summary>
		public static IList<DrawnControl> Drawn { get; private set; }

		static GUI()
		{
			Drawn = new List<DrawnControl>();
		}

		public static void Label(Rect position, string text)
		{
			Record("Label", text, position);
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", text, position);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("Texture", NameOf(image), position);
		}

		// Host API

		/// <summary>Clicks, in the next frame's GUI, the first enabled control showing that text.</summary>
		public static void QueueClick(string text)
		{
			_queuedClicks.Add(text);
		}

		/// <summary>Types, in the next frame's GUI, newText into the enabled text field showing oldText.</summary>
		public static void QueueText(string oldText, string newText)
		{
			_queuedTexts.Add(new KeyValuePair<string, string>(oldText, newText));
		}

		/// <summary>
		/// Runs a frame's GUI: a Layout pass, a KeyDown pass for each key that went down this frame,
		/// then the Repaint pass, which records the controls and delivers the queued clicks and text.
		/// </summary>
		internal static void RunGUI(Action callOnGUI)
		{
			_clicks = new List<string>(_queuedClicks);
			_texts = new List<KeyValuePair<string, string>>(_queuedTexts);
			_queuedClicks.Clear();
			_queuedTexts.Clear();
			_drawing = new List<DrawnControl>();

			Pass(EventType.Layout, KeyCode.None, callOnGUI);
			foreach (KeyCode key in new List<KeyCode>(Input.KeysDown))
				Pass(EventType.KeyDown, key, callOnGUI);
			Pass(EventType.Repaint, KeyCode.None, callOnGUI);

			Drawn = _drawing;
			Event.current = null;
		}

		private static void Pass(EventType type, KeyCode key, Action callOnGUI)
		{
			Event.current = new Event
			{
				type = type,
				keyCode = key,
				mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y),
			};
			enabled = true;
			color = Color.white;
			GUILayoutUtility.Reset();
			callOnGUI();
		}

		internal static string NameOf(Texture image)
		{
			return image != null ? image.name : "";
		}

		/// <summary>Records a control drawn in the Repaint pass.</summary>
		internal static void Record(string kind, string text, Rect position)
		{
			if (Event.current != null && Event.current.type == EventType.Repaint)
				_drawing.Add(new DrawnControl { Kind = kind, Text = text, Enabled = enabled, Rect = position });
		}

		/// <summary>Whether a queued click reaches this control now; it is then used up.</summary>
		internal static bool Clicked(string text)
		{
			if (Event.current == null || Event.current.type != EventType.Repaint || !enabled)
				return false;
			return _clicks.Remove(text);
		}

		/// <summary>The text a text field showing <paramref name="text"/> has after the queued typing.</summary>
		internal static string Typed(string text)
		{
			if (Event.current == null || Event.current.type != EventType.Repaint || !enabled)
				return text;
			int i = _texts.FindIndex(t => t.Key == text);
			if (i < 0)
				return text;
			string typed = _texts[i].Value;
			_texts.RemoveAt(i);
			return typed;
		}
	}

	/// <summary>Controls placed one after another in the current layout group.</summary>
	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			Rect rect = GUILayoutUtility.Next(GUILayoutUtility.TextSize(text), options);
			GUI.Record("Button", text, rect);
			return GUI.Clicked(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return Toggle(value, text, (GUIStyle)null, options);
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			Rect rect = GUILayoutUtility.Next(GUILayoutUtility.TextSize(text), options);
			GUI.Record("Toggle", text, rect);
			return GUI.Clicked(text) ? !value : value;
		}

		public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options)
		{
			string text = GUI.NameOf(image);
			Rect rect = GUILayoutUtility.Next(GUILayoutUtility.ImageSize(image), options);
			GUI.Record("Toggle", text, rect);
			return GUI.Clicked(text) ? !value : value;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Record("Label", text, GUILayoutUtility.Next(GUILayoutUtility.TextSize(text), options));
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			Rect rect = GUILayoutUtility.Next(GUILayoutUtility.TextSize(text), options);
			GUI.Record("TextField", text, rect);
			return GUI.Typed(text);
		}

		/// <summary>Starts a vertical group filling <paramref name="screenRect"/>, apart from the enclosing layout.</summary>
		public static void BeginArea(Rect screenRect)
		{
			GUILayoutUtility.Begin(new GUILayoutUtility.Group(screenRect, false, true));
		}

		public static void EndArea()
		{
			GUILayoutUtility.End();
		}

		public static void BeginHorizontal()
		{
			GUILayoutUtility.Begin(GUILayoutUtility.Nested(true));
		}

		public static void EndHorizontal()
		{
			GUILayoutUtility.End();
		}

		/// <summary>Starts a scrolling vertical group; the view never scrolls, so the position is kept.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition)
		{
			GUILayoutUtility.Begin(GUILayoutUtility.Nested(false));
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return BeginScrollView(scrollPosition);
		}

		public static void EndScrollView()
		{
			GUILayoutUtility.End();
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption { fixedWidth = width };
		}

		public static GUILayoutOption MaxWidth(float maxWidth)
		{
			return new GUILayoutOption { maxWidth = maxWidth };
		}

		public static GUILayoutOption MaxHeight(float maxHeight)
		{
			return new GUILayoutOption { maxHeight = maxHeight };
		}
	}

	/// <summary>A size option of a layout control.</summary>
	public sealed class GUILayoutOption
	{
		internal float? fixedWidth, maxWidth, maxHeight;
	}

	/// <summary>The look of a control, given by its name (such as "Button"); every control looks alike here.</summary>
	public class GUIStyle
	{
		public static implicit operator GUIStyle(string str)
		{
			return new GUIStyle();
		}
	}

	/// <summary>The layout groups of the current GUI pass and the rect of the last control.</summary>
	public static class GUILayoutUtility
	{
		private const float Spacing = 4;
		private const float LineHeight = 16;
		private const float CharWidth = 7;
		private const float Padding = 6;

		/// <summary>A group placing its children one below (vertical) or beside (horizontal) another.</summary>
		internal class Group
		{
			internal readonly Rect rect;
			internal readonly bool horizontal;
			internal readonly bool isArea;
			internal float used;
			internal float breadth;

			internal Group(Rect rect, bool horizontal, bool isArea)
			{
				this.rect = rect;
				this.horizontal = horizontal;
				this.isArea = isArea;
			}
		}

		private static readonly Stack<Group> _groups = new Stack<Group>();
		private static Rect _lastRect;

		/// <summary>The rect of the last control (or group) laid out.</summary>
		public static Rect GetLastRect()
		{
			return _lastRect;
		}

		/// <summary>Starts a pass: one vertical group over the whole screen.</summary>
		internal static void Reset()
		{
			_groups.Clear();
			_groups.Push(new Group(new Rect(0, 0, Screen.width, Screen.height), false, true));
			_lastRect = new Rect(0, 0, 1, 1);
		}

		internal static void Begin(Group group)
		{
			_groups.Push(group);
		}

		/// <summary>Ends the innermost group; a nested one then takes its place in its parent.</summary>
		internal static void End()
		{
			Group group = _groups.Pop();
			if (group.isArea)
				return;
			Vector2 size = group.horizontal
				? new Vector2(Mathf.Max(0, group.used - Spacing), group.breadth)
				: new Vector2(group.breadth, Mathf.Max(0, group.used - Spacing));
			Place(size);
		}

		/// <summary>A group nested at the next place of the current one, as wide as the room left there.</summary>
		internal static Group Nested(bool horizontal)
		{
			Group parent = _groups.Peek();
			Rect rect = parent.horizontal
				? new Rect(parent.rect.x + parent.used, parent.rect.y, parent.rect.width - parent.used, 0)
				: new Rect(parent.rect.x, parent.rect.y + parent.used, parent.rect.width, 0);
			return new Group(rect, horizontal, false);
		}

		/// <summary>
		/// The rect of the next control of that natural size: as wide as the group in a vertical
		/// group, its natural width in a horizontal one, then bounded by the options.
		/// </summary>
		internal static Rect Next(Vector2 size, GUILayoutOption[] options)
		{
			Group group = _groups.Peek();
			if (!group.horizontal)
				size.x = group.rect.width;
			foreach (GUILayoutOption option in options)
			{
				if (option.fixedWidth.HasValue)
					size.x = option.fixedWidth.Value;
				if (option.maxWidth.HasValue)
					size.x = Mathf.Min(size.x, option.maxWidth.Value);
				if (option.maxHeight.HasValue)
					size.y = Mathf.Min(size.y, option.maxHeight.Value);
			}
			return Place(size);
		}

		private static Rect Place(Vector2 size)
		{
			Group group = _groups.Peek();
			Rect rect;
			if (group.horizontal)
			{
				rect = new Rect(group.rect.x + group.used, group.rect.y, size.x, size.y);
				group.used += size.x + Spacing;
				group.breadth = Mathf.Max(group.breadth, size.y);
			}
			else
			{
				rect = new Rect(group.rect.x, group.rect.y + group.used, size.x, size.y);
				group.used += size.y + Spacing;
				group.breadth = Mathf.Max(group.breadth, size.x);
			}
			_lastRect = rect;
			return rect;
		}

		/// <summary>The natural size of a control showing text: a line of 16 pixels per text line.</summary>
		internal static Vector2 TextSize(string text)
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Math.Max(longest, line.TrimEnd('\r').Length);
			return new Vector2(longest * CharWidth + 2 * Padding, lines.Length * LineHeight + Padding);
		}

		/// <summary>The natural size of a control showing an image.</summary>
		internal static Vector2 ImageSize(Texture image)
		{
			float width = image != null && image.width > 0 ? image.width : 32;
			float height = image != null && image.height > 0 ? image.height : 32;
			return new Vector2(width + 2 * Padding, height + Padding);
		}
	}
}
