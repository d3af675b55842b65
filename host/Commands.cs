/*
 * Drives the engine from text commands: each line is echoed, split into words and dispatched on
 * its first word, either to set Input or queue a GUI action and then run frames through
 * EngineHost.RunFrame, or to print the controls drawn last frame or the scene's active objects.
 * Input is always set before the frames run, so those frames see it. Errors from missing words or
 * bad values are caught and printed, and reading carries on with the next line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the player's part: takes typed commands, feeds them to the engine stand-in's input and
/// GUI, runs frames, and prints what a player sees. Every input command runs at least one frame.
/// </summary>
public class Commands
{
	private readonly TextWriter _out;

	public Commands(TextWriter output)
	{
		_out = output;
	}

	/// <summary>
	/// Runs one command line; returns false on <c>quit</c>. Blank lines and lines starting with
	/// '#' do nothing.
	/// </summary>
	public bool Execute(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
			return true;

		// The echo puts each command in front of its output, so a transcript reads as a log.
		_out.WriteLine("> " + line);
		var words = Words(line);
		// Everything after the first word, trimmed of spaces and outer quotes, so a label with
		// spaces works quoted or not; `button "New Ship"` gives New Ship.
		var rest = line.Substring(line.IndexOf(words[0]) + words[0].Length).Trim().Trim('"');
		try
		{
			switch (words[0])
			{
				case "quit":
					return false;
				case "frames":
					Frames(int.Parse(words[1]));
					break;
				case "key":
					Input.TapKey(Key(words[1]));
					Frames(1);
					break;
				case "hold":
					Input.SetKey(Key(words[1]), true);
					Frames(1);
					break;
				case "release":
					Input.SetKey(Key(words[1]), false);
					Frames(1);
					break;
				case "mouse":
					Input.SetMousePosition(new Vector3(Num(words[1]), Num(words[2]), 0));
					Frames(1);
					break;
				case "world":
					// The point is converted with the main camera as it stands when the command
					// runs.
					Input.SetMousePosition(WorldToScreen(Num(words[1]), Num(words[2])));
					Frames(1);
					break;
				case "click":
					Input.TapMouseButton(Button(words[1]));
					Frames(1);
					break;
				case "drag":
				case "wdrag":
					Drag(Button(words[1]), new Vector3(Num(words[2]), Num(words[3]), 0), new Vector3(Num(words[4]), Num(words[5]), 0), words[0] == "wdrag");
					break;
				case "button":
					// This is only a warning; the click is queued and the frames run anyway.
					if (!GUI.Drawn.Any(c => c.Enabled && c.Text == rest))
						_out.WriteLine("no enabled control \"" + rest + "\" on screen");
					GUI.QueueClick(rest);
					Frames(2);
					break;
				case "text":
					if (!GUI.Drawn.Any(c => c.Enabled && c.Text == words[1]))
						_out.WriteLine("no enabled control \"" + words[1] + "\" on screen");
					GUI.QueueText(words[1], words[2]);
					Frames(2);
					break;
				case "screen":
					PrintScreen();
					break;
				case "objects":
					PrintObjects();
					break;
				default:
					_out.WriteLine("unknown command \"" + words[0] + "\"");
					break;
			}
		}
		catch (Exception e)
		{
			_out.WriteLine("error: " + e.Message);
		}
		return true;
	}

	/// <summary>
	/// A count of zero or less runs no frame.
	/// </summary>
	public void Frames(int count)
	{
		for (int i = 0; i < count; ++i)
			EngineHost.RunFrame();
	}

	/// <summary>
	/// Splits a line at white space; double quotes hold a word with spaces.
	/// </summary>
	private static string[] Words(string line)
	{
		var words = new System.Collections.Generic.List<string>();
		var word = new System.Text.StringBuilder();
		bool quoted = false, any = false;
		// A quote toggles quoting and is not kept. Adjacent quoted and plain text join into one
		// word (ab"c d" gives abc d), and `any` lets an empty pair of quotes count as a word.
		foreach (char c in line)
		{
			if (c == '"')
			{
				quoted = !quoted;
				any = true;
			}
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (any)
					words.Add(word.ToString());
				word.Clear();
				any = false;
			}
			else
			{
				word.Append(c);
				any = true;
			}
		}
		if (any)
			words.Add(word.ToString());
		return words.ToArray();
	}

	private static float Num(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	private static KeyCode Key(string word)
	{
		// The match ignores case, so "space" finds KeyCode.Space.
		return (KeyCode)Enum.Parse(typeof(KeyCode), word, true);
	}

	private static int Button(string word)
	{
		switch (word)
		{
			// Unity's mouse button indices.
			case "left": return 0;
			case "right": return 1;
			case "middle": return 2;
		}
		throw new ArgumentException("button must be left, right or middle");
	}

	private static Vector3 WorldToScreen(float x, float y)
	{
		// Depth is dropped so the result is a plain screen position like the mouse command's.
		var screen = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
		screen.z = 0;
		return screen;
	}

	/// <summary>
	/// Presses the button at <paramref name="from"/>, moves to <paramref name="to"/> over five
	/// frames and releases it there; world points are turned into screen points each frame, as
	/// the camera may move.
	/// </summary>
	private void Drag(int button, Vector3 from, Vector3 to, bool world)
	{
		const int steps = 5;
		// Six positions including both ends: from (0,0) to (10,0) gives x 0, 2, 4, 6, 8, 10. The
		// button goes down before the first frame, and with the release frame a drag runs seven
		// frames.
		for (int i = 0; i <= steps; ++i)
		{
			var point = Vector3.Lerp(from, to, i / (float)steps);
			Input.SetMousePosition(world ? WorldToScreen(point.x, point.y) : point);
			if (i == 0)
				Input.SetMouseButton(button, true);
			Frames(1);
		}
		Input.SetMouseButton(button, false);
		Frames(1);
	}

	/// <summary>
	/// Prints the controls drawn in the last frame.
	/// </summary>
	public void PrintScreen()
	{
		foreach (var control in GUI.Drawn)
		{
			var r = control.Rect;
			// Kind is padded to 8 and the quoted text to 40 characters, and the rectangle is
			// rounded to whole units.
			_out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-8} {1,-40} {2} ({3:0},{4:0} {5:0}x{6:0})",
				control.Kind, "\"" + Flat(control.Text) + "\"", control.Enabled ? "enabled " : "disabled", r.x, r.y, r.width, r.height));
		}
	}

	/// <summary>
	/// Prints the scene's active root objects with their position; ships with their parts and
	/// people.
	/// </summary>
	public void PrintObjects()
	{
		// Only active objects are listed. Sorting by instance ID gives a fixed order instead of
		// the search's.
		var all = UnityEngine.Object.FindObjectsOfType(typeof(Transform))
			.Cast<Transform>()
			.Where(t => t.gameObject.active)
			.OrderBy(t => t.GetInstanceID())
			.ToList();
		var roots = all.Where(t => t.parent == null);
		foreach (var root in roots)
		{
			var ship = root.GetComponent<ShipManager>();
			if (ship != null)
				PrintShip(ship);
			else
			{
				_out.WriteLine("  " + root.name + " at " + Pos(root.position));
				// Objects that are not ships show only their direct children.
				foreach (var child in all.Where(t => t.parent == root))
					_out.WriteLine("    " + child.name + " at " + Pos(child.position));
			}
		}
	}

	private void PrintShip(ShipManager ship)
	{
		var body = ship.rigidbody;
		// The angle is the z rotation. Velocity appears only when the ship has a rigidbody.
		_out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  ship {0} \"{1}\" allegiance {2} at {3} angle {4:0.#}{5} parts {6} people {7}",
			ship.GetInstanceID(), ship.Filepath, ship.Allegiance, Pos(ship.transform.position), ship.transform.eulerAngles.z,
			body != null ? " velocity " + Pos(body.velocity) : "", ship.Parts.Count, ship.People.Count));
		// Parts are listed row by row, then by column.
		foreach (var part in ship.Parts.OrderBy(p => p.Row).ThenBy(p => p.Column))
		{
			// The part's own name is used when it has no prefab. Ammo shows only when MaxAmmo is
			// above zero, and "beam firing" shows when a Beam sits anywhere under the part.
			_out.WriteLine(string.Format(CultureInfo.InvariantCulture, "    part {0,-14} ({1},{2}) rot {3} hp {4} structure {5}{6} {7} crew {8}/{9}{10}{11}",
				part.OriginalPrefab != null ? part.OriginalPrefab.name : part.name, part.Column, part.Row, part.Rotation, part.HitPoints, part.StructurePoints,
				part.MaxAmmo > 0 ? " ammo " + part.CurAmmo + "/" + part.MaxAmmo : "",
				part.CanOperate ? "operable" : "inoperable", part.CurrentCrew.Count, part.MinCrew,
				part.IsInvalid ? " cut-off" : "", part.GetComponentInChildren<Beam>() != null ? " beam firing" : ""));
		}
		foreach (var person in ship.People)
		{
			var order = person.CurrentOrder;
			_out.WriteLine(string.Format("    person {0} cell ({1},{2}) order {3}{4}{5}",
				person.GetInstanceID(), person.CurrentColRow.Column, person.CurrentColRow.Row,
				order != null ? order.GetType().Name : "none",
				person.CarryingAmmo ? " carrying ammo" : "", person.CarryingRepair ? " carrying repair" : ""));
		}
	}

	private static string Pos(Vector3 v)
	{
		// At most two decimals. The invariant culture keeps a point as the decimal separator in
		// any locale.
		return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", v.x, v.y);
	}

	private static string Flat(string text)
	{
		// Null becomes empty, and line breaks become " | " so each control stays on one output
		// line.
		return (text ?? "").Replace("\r", "").Replace("\n", " | ");
	}
}
