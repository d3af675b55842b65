/*
 * Each test loads the builder level and moves the mouse to a fixed screen point, then drives the
 * tools through host commands: tool buttons, world clicks, held keys and frame counts. It checks
 * the results through the status labels, which buttons are enabled, the parts found on the ship
 * and the stored preferences. Click converts a grid cell to the world point at its centre. Keys
 * held in one test stay held for the next unless Dispose releases them, because the tests share
 * the engine collection and its input.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The builder's tools and the rules they rest on, played through the host's scenes and commands
/// (controls clicked by their text, clicks on world points, keys), in a scratch working directory.
/// </summary>
[Collection("engine")]
public class BuilderTests : HostTest
{
	private const string Hint = "Use the arrow keys";

	public BuilderTests()
	{
		EngineHost.LoadLevelNow("builder");
		// Starting every test from the same cursor point keeps hover and drag results the same
		// from test to test.
		Run("mouse 512 384");
	}

	public override void Dispose()
	{
		// A failed test may leave keys held; later tests share the input.
		foreach (var key in new[] { KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.P, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Equals, KeyCode.Minus })
			Input.SetKey(key, false);
		// The keys are released before the base cleanup runs.
		base.Dispose();
	}

	/// <summary>
	/// Left-clicks the middle of the cell at (column, row) with the tool in hand.
	/// </summary>
	private void Click(int column, int row)
	{
		// Adding 0.5 aims at the cell centre, so Click(-1, 0) sends "world -0.5 0.5". The
		// invariant culture writes a dot as the decimal separator under any locale.
		Run(string.Format(CultureInfo.InvariantCulture, "world {0} {1}", column + 0.5f, row + 0.5f), "click left");
	}

	private static bool Shown(string prefix)
	{
		// Controls drawn without text are skipped.
		return GUI.Drawn.Any(c => c.Text != null && c.Text.StartsWith(prefix));
	}

	private static ShipPart PartAt(int column, int row)
	{
		// This gives null for an empty cell, which the placement tests assert on.
		return BuilderUI.Current.Ship.Parts.GetPartAt(column, row);
	}

	[Fact]
	public void EmptyShipTakesACockpitFirstAndCannotBeSavedBefore()
	{
		// With no cockpit yet, the Corridor control is disabled, and a click with the structure
		// tool adds nothing.
		Run("button Structure");
		Assert.False(IsEnabled("Corridor"));
		Click(0, 0);
		Assert.Equal("Parts: 0", Label("Parts:"));
		Assert.True(Shown("Ship has no Cockpit."));
		Assert.False(IsEnabled("Save"));
		Assert.False(IsEnabled("Save & Test"));

		Run("button Command");
		Click(0, 0);

		Assert.Equal("Parts: 1", Label("Parts:"));
		Assert.False(Shown("Ship has no Cockpit."));
		Assert.True(IsEnabled("Save"));
		Assert.True(IsEnabled("Save & Test"));
	}

	[Fact]
	public void PartNeedsASideNeighbourAndHoldingPSkipsItsCrew()
	{
		// The builder's starting tool places the cockpit here, as every test in this class
		// assumes.
		Click(0, 0);
		Run("button Support");

		// Cell (1, 1) only touches the cockpit at a corner, so nothing is placed there.
		Click(1, 1);
		Assert.Null(PartAt(1, 1));

		// With P held, the ammo bay at (1, 0) comes without crew and the count stays 1. Placed
		// normally at (0, 1), it brings two people: 1 + 2 = 3.
		Run("hold P");
		Click(1, 0);
		Run("release P");
		Assert.Equal("Ammo Bay", PartAt(1, 0).OriginalPrefab.name);
		Assert.Equal("Crew: 1", Label("Crew:"));

		Click(0, 1);
		Assert.Equal("Crew: 3", Label("Crew:"));
	}

	[Fact]
	public void PartsStayInsideTheBuilderBorders()
	{
		// Left and bottom borders are the first free cell, right and top one past the last.
		var ui = BuilderUI.Current;
		// With these borders, columns and rows -1 to 1 are allowed. Clicks at -2 fall below the
		// left and bottom borders, and clicks at 2 reach the right and top borders, so three of
		// the eight clicks are rejected.
		ui.LeftBorder = -1;
		ui.BottomBorder = -1;
		ui.RightBorder = 2;
		ui.TopBorder = 2;
		Click(0, 0);
		Run("button Structure");

		foreach (var cell in new[] { (-1, 0), (-2, 0), (1, 0), (2, 0), (0, -1), (0, -2), (0, 1), (0, 2) })
			Click(cell.Item1, cell.Item2);

		Assert.Equal(new[] { "-1,0", "0,-1", "0,0", "0,1", "1,0" },
			ui.Ship.Parts.Select(p => p.Column + "," + p.Row).OrderBy(s => s));
	}

	[Fact]
	public void PartsKeepOutOfProhibitedMargins()
	{
		// The thruster's nozzle side (right, at rotation 0) must stay clear.
		Click(0, 0);

		Run("button Engines");
		// At (-1, 0) the nozzle side would face the cockpit. At (0, 1) the nozzle side faces (1,
		// 1), so a corridor is refused there but accepted at (1, 0).
		Click(-1, 0);
		Assert.Null(PartAt(-1, 0));
		Click(0, 1);
		Assert.Same(Scenes.Thruster, PartAt(0, 1).OriginalPrefab);

		Run("button Structure");
		Click(1, 1);
		Assert.Null(PartAt(1, 1));
		Click(1, 0);
		Assert.NotNull(PartAt(1, 0));
	}

	[Fact]
	public void ThrustersStopAtTheLimit()
	{
		Click(0, 0);
		// Turned so that each nozzle points down, away from the next thruster.
		Run("button Engines", "button >");

		// Eleven clicks are made at columns 1 to 11; the tenth thruster fills the limit, so column
		// 11 stays empty.
		for (int column = 1; column <= 11; ++column)
			Click(column, 0);

		Assert.Equal("Thrusters: 10 / 10", Label("Thrusters:"));
		Assert.NotNull(PartAt(10, 0));
		Assert.Null(PartAt(11, 0));
	}

	[Fact]
	public void ShadowTurnsWithTheButtonsAndKeysAndThePartIsPlacedSo()
	{
		var shadow = (BuilderShadow)UnityEngine.Object.FindObjectsOfType(typeof(BuilderShadow)).Single();

		// The < button and Comma each add one to the rotation, while > and Period each take one
		// off, wrapping modulo 4. The trace is 0 → 1 → 2, then 2 → 1 → 0 → 3, then < wraps 3 → 0.
		// Period then gives 3, which the placed part takes.
		Run("button <");
		Assert.Equal(1, shadow.Rotation);
		Run("key Comma");
		Assert.Equal(2, shadow.Rotation);
		Run("button >", "key Period", "key Period");
		Assert.Equal(3, shadow.Rotation);
		Run("button <");
		Assert.Equal(0, shadow.Rotation);
		Run("key Period");

		Click(0, 0);
		Assert.Equal(3, PartAt(0, 0).Rotation);
	}

	[Fact]
	public void DeleteToolRemovesAPartWithItsCrewInOneUndoableAction()
	{
		Click(0, 0);
		Run("button Support");
		// The support part brings two crew on top of the cockpit's one.
		Click(1, 0);
		Assert.Equal("Crew: 3", Label("Crew:"));

		Run("button Delete Part");
		// One delete removes the part and both of its crew. A single Undo then restores parts and
		// crew together.
		Click(1, 0);
		Assert.Equal("Parts: 1", Label("Parts:"));
		Assert.Equal("Crew: 1", Label("Crew:"));

		Run("button Undo");
		Assert.Equal("Parts: 2", Label("Parts:"));
		Assert.Equal("Crew: 3", Label("Crew:"));
	}

	[Fact]
	public void PeopleToolsAddAndRemoveCrewAndRightClickDoesTheOpposite()
	{
		Click(0, 0);
		Run("button People");

		// Each left click with the add tool adds one person; a right click removes one.
		Click(0, 0);
		Assert.Equal("Crew: 2", Label("Crew:"));
		Run("click right");
		Assert.Equal("Crew: 1", Label("Crew:"));

		// The second left click finds nobody to remove, so the count stays at 0 rather than going
		// negative.
		Run("button Delete Person", "click left", "click left");
		Assert.Equal("Crew: 0", Label("Crew:"));
		Run("click right");
		Assert.Equal("Crew: 1", Label("Crew:"));
	}

	[Fact]
	public void UndoAndRedoKeys()
	{
		Click(0, 0);
		Run("button Weapons");
		Click(1, 0);
		// Control stays held for the rest of the test, so Z and Y act as ctrl-Z and ctrl-Y.
		// Dispose lets go of it.
		Run("hold LeftControl");

		Run("key Z");
		Assert.Equal("Parts: 1", Label("Parts:"));
		Assert.Equal("Crew: 1", Label("Crew:"));
		Run("key Y");
		Assert.Equal("Parts: 2", Label("Parts:"));
		Assert.Equal("Crew: 2", Label("Crew:"));

		// The cockpit's action is still there to undo when ctrl-shift-z redoes the turret.
		Run("key Z", "hold LeftShift", "key Z");
		Assert.Equal("Parts: 2", Label("Parts:"));
		Assert.Equal("Crew: 2", Label("Crew:"));
	}

	[Fact]
	public void HintsToggleIsStoredAndHoldsInTheGame()
	{
		Click(0, 0);
		// The hint shows once a cockpit is placed.
		Assert.True(Shown(Hint));

		Run("button ?");
		Assert.False(Shown(Hint));
		// Reading with a default of 1 shows that a 0 was actually written. The later check reads
		// with a default of 0 for the same reason.
		Assert.Equal(0, PlayerPrefs.GetInt("ShowHints", 1));

		// The hidden hint stays hidden in the game scene, and toggling it there writes the same
		// key.
		Run("button Save & Test", "frames 2");
		Assert.False(Shown(Hint));
		Run("button ?");
		Assert.True(Shown(Hint));
		Assert.Equal(1, PlayerPrefs.GetInt("ShowHints", 0));
	}

	[Fact]
	public void CameraPansWithArrowsAndMiddleDragAndZoomsWithinLimits()
	{
		var camera = Camera.main;

		// Holding the arrows for 49 frames pans about one unit on each axis.
		Run("hold RightArrow", "hold UpArrow", "frames 49", "release RightArrow", "release UpArrow");
		Assert.InRange(camera.transform.position.x, 0.9f, 1.1f);
		Assert.InRange(camera.transform.position.y, 0.9f, 1.1f);

		// Dragging the view by 100 pixels moves it 100 * 20 / 768 units the other way.
		Run("drag middle 612 384 512 384");
		// The drag adds 100 * 20 / 768 ≈ 2.6 units, on top of the 0.9 to 1.1 from the arrows.
		Assert.InRange(camera.transform.position.x, 1f + 2.5f, 1.1f + 2.7f);

		// - zooms out, + (the = key) zooms in.
		Run("hold Minus", "frames 30", "release Minus");
		Assert.True(camera.orthographicSize > 11f);
		Run("hold Equals", "frames 300", "release Equals");
		// After 300 frames of zooming in, the size settles at the lower limit of 2.
		Assert.InRange(camera.orthographicSize, 2f, 2.01f);
	}

	[Fact]
	public void FFollowsTheShipUntilTheViewIsPanned()
	{
		Click(0, 0);
		// Panning left first moves the view away from the cockpit, so the F key has somewhere to
		// bring it back from.
		Run("hold LeftArrow", "frames 200", "release LeftArrow");
		var camera = Camera.main;
		var controller = camera.GetComponent<CameraController>();

		Run("key F", "hold Minus", "frames 300", "release Minus");
		Assert.True(controller.FollowActive);
		// Following keeps the view on the cockpit centre at (0.5, 0.5), even while zooming out.
		Assert.InRange(camera.transform.position.x, 0.45f, 0.55f);
		Assert.InRange(camera.transform.position.y, 0.45f, 0.55f);
		Assert.True(camera.orthographicSize > 11f);

		// A single pan key press ends following.
		Run("key DownArrow");
		Assert.False(controller.FollowActive);
	}
}
