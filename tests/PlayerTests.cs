/*
 * Plays the game through host commands as a player would: loading scenes, moving the world cursor,
 * clicking, pressing buttons by their label and typing into fields. The facts then read the totals
 * and enabled state of the drawn controls, or the live ship objects. Most facts start from
 * BuildScout, which leaves a four-part ship named Scout in the builder, and then go on to undo,
 * saving and loading, test play, the main menu, combat and movement orders. HostTest supplies the
 * scratch working directory, so saved ships do not outlast a test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What a player does, driven through the host's scenes and commands, in a scratch working
/// directory (ship files and preferences live there).
/// </summary>
[Collection("engine")]
public class PlayerTests : HostTest
{
	/// <summary>
	/// Two frames pass after loading, so commands run against a scene that has already gone through
	/// frame updates.
	/// </summary>
	private void Load(string scene)
	{
		EngineHost.LoadLevelNow(scene);
		_host.Frames(2);
	}

	/// <summary>
	/// Builds a cockpit (0,0) with a corridor (0,-1), an ammo bay (-1,-1) and a bullet turret
	/// (1,-1) facing spawn point 1, each with its crew, in the builder.
	/// </summary>
	private void BuildScout()
	{
		Load("builder");
		// Every part is placed by moving the cursor to a cell centre and left-clicking; the last
		// text command renames the ship so it saves as Scout.
		Run("world 0.5 0.5", "click left",
			"button Structure", "world 0.5 -0.5", "click left",
			"button Support", "world -0.5 -0.5", "click left",
			"button Weapons", "world 1.5 -0.5", "click left",
			"text \"Unnamed Ship\" Scout", "frames 1");
	}

	[Fact]
	public void PlacedPartsShowInTheTotals()
	{
		BuildScout();

		Assert.Equal("Parts: 4", Label("Parts:"));
		Assert.Equal("Crew: 4", Label("Crew:"));
		// Four parts and four crew come to 100 + 10 + 60 + 40 + 4 = 214.
		Assert.Equal("Cost: $" + (100 + 10 + 60 + 40 + 4) + " mil.", Label("Cost:"));
		Assert.True(IsEnabled("Save"));
	}

	[Fact]
	public void UndoAndRedoWholeActions()
	{
		BuildScout();

		Run("button Undo");
		Assert.Equal("Parts: 3", Label("Parts:"));
		Assert.Equal("Crew: 3", Label("Crew:"));

		Run("button Redo");
		Assert.Equal("Parts: 4", Label("Parts:"));
		Assert.Equal("Crew: 4", Label("Crew:"));
	}

	[Fact]
	public void SavedShipLoadsTheSame()
	{
		BuildScout();
		Run("button Save", "button New");
		Assert.Equal("Parts: 0", Label("Parts:"));

		Run("button Load", "button Scout");

		var ship = BuilderUI.Current.Ship;
		// Sorted as text, so the check does not depend on the order the parts are listed in.
		Assert.Equal(new[] { "Ammo Bay (-1,-1)", "Bullet Turret (1,-1)", "Cockpit (0,0)", "Corridor (0,-1)" },
			ship.Parts.Select(p => p.OriginalPrefab.name + " (" + p.Column + "," + p.Row + ")").OrderBy(s => s));
		Assert.Equal(4, ship.People.Count);
	}

	[Fact]
	public void SaveAndTestPutsTheShipAtTheSpawnPoint()
	{
		BuildScout();
		Run("button Save & Test", "frames 2");

		var ship = GameLogic.Current.PlayerShip;
		Assert.NotNull(ship);
		Assert.Equal(Scenes.SpawnPoint0.x, ship.transform.position.x);
		Assert.Equal(Scenes.SpawnPoint0.y, ship.transform.position.y);
		Assert.Equal(4, ship.Parts.Count);
		Assert.True(IsEnabled("Return to Builder"));

		Run("button Return to Builder");
		Assert.Equal(4, BuilderUI.Current.Ship.Parts.Count);
	}

	[Fact]
	public void MainMenuPlaysASavedShip()
	{
		BuildScout();
		Run("button Save", "button Main Menu");

		Run("button Play Scout", "frames 2");

		Assert.False(GameLogic.IsTestMode);
		Assert.Equal(4, GameLogic.Current.PlayerShip.Parts.Count);
		Assert.True(IsEnabled("Quit"));

		Run("button Quit");
		Assert.True(IsEnabled("Builder"));
	}

	[Fact]
	public void MovementOrderBringsTheShipThereAndSlowsIt()
	{
		Load("builder");
		Run("world 0.5 0.5", "click left",
			"button Engines", "button >", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left",
			"text \"Unnamed Ship\" Mover", "button Save & Test", "frames 50");

		// The click at (0.5, 10.5) gives the movement order, and 1500 frames leave time to arrive
		// and brake to under 0.1.
		Run("world 0.5 10.5", "click left", "frames 1500");

		var ship = GameLogic.Current.PlayerShip;
		Assert.InRange(((Vector2)ship.Bridge.transform.position - new Vector2(0.5f, 10.5f)).magnitude, 0f, 1f);
		Assert.InRange(ship.rigidbody.velocity.magnitude, 0f, 0.1f);
	}

	[Fact]
	public void GunFiresOnASpawnedEnemyAndDamagesIt()
	{
		BuildScout();
		Run("button Save & Test", "frames 50", "button Spawn Enemy", "button Scout");

		Run("frames 300");

		// Single throws unless exactly one ship has allegiance 1, the spawned enemy.
		var enemy = ShipManager.AllShips.Single(s => s.Allegiance == 1);
		Assert.True(GameLogic.Current.ShotsFired > 0);
		// Parts start at 1000 hit points, so any part below that has been hit.
		Assert.Contains(enemy.Parts, p => p.HitPoints < 1000);
	}
}
