/*
 * The tests build ships in the builder through host commands, run them with Save & Test, and then
 * drive the game scene with its mode keys: F1, F2 for direct control, F3 for combat and F4 for
 * people. They also use tool buttons and world-point clicks and drags. Test and Scout provide the
 * player's ship, and the ship file is written into the working directory, where the RPC test reads
 * it back. Assertions check rigid body velocities, turret targets, part hit and structure points,
 * crew orders, the countdown labels and the ships rebuilt from network packets. Timings are given
 * in frames, so each check depends on how many frames pass before it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game scene's modes and tools (direct control, combat, people orders, damage, test tools, timers and
/// RPCs), driven through the host's scenes and commands as a player drives them, in a scratch
/// working directory (ship files live there).
/// </summary>
[Collection("engine")]
public class GameSceneTests : HostTest
{
	/// <summary>
	/// Builds a ship in the builder from a cockpit at (0,0) and the given placing commands, names
	/// it and runs Save &amp; Test; returns the player's ship once its crew stands at their posts.
	/// </summary>
	private ShipManager Test(string name, params string[] placing)
	{
		EngineHost.LoadLevelNow("builder");
		// The two frames come before the first click so the builder is ready; that click places
		// the cockpit with the starting tool.
		_host.Frames(2);
		Run("world 0.5 0.5", "click left");
		Run(placing);
		// The text command renames the ship from its default name. The 20 frames let the crew
		// reach their posts before the ship is returned.
		Run("text \"Unnamed Ship\" " + name, "button Save & Test", "frames 20");
		return GameLogic.Current.PlayerShip;
	}

	/// <summary>
	/// Cockpit (0,0), corridor (0,-1), ammo bay (-1,-1) and bullet turret (1,-1), each with its crew.
	/// </summary>
	private ShipManager Scout()
	{
		// Each world point is a cell centre: 0.5 -0.5 is cell (0, -1), -0.5 -0.5 is (-1, -1) and
		// 1.5 -0.5 is (1, -1).
		return Test("Scout",
			"button Structure", "world 0.5 -0.5", "click left",
			"button Support", "world -0.5 -0.5", "click left",
			"button Weapons", "world 1.5 -0.5", "click left");
	}

	[Fact]
	public void DirectControlKeysDriveAndTurnTheShip()
	{
		// Two thrusters beside the cockpit push forward (+y), one in front pushes back.
		var ship = Test("Mover", "button Engines", "button >", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left",
			"button <", "button <", "world 0.5 1.5", "click left");
		// F2 switches to direct control, where W, S, Q and E drive the ship.
		Run("key F2");

		Run("hold W", "frames 25", "release W");
		Assert.True(ship.rigidbody.velocity.y > 0.1f);
		// S is held three times as long as W because the single rear-pushing thruster must first
		// undo the forward speed.
		Run("hold S", "frames 75", "release S");
		Assert.True(ship.rigidbody.velocity.y < -0.1f);

		Run("hold Q", "frames 25", "release Q");
		// Q turns the ship toward positive z. E then needs 50 frames to reverse that spin.
		Assert.True(ship.rigidbody.angularVelocity.z > 0.1f);
		Run("hold E", "frames 50", "release E");
		Assert.True(ship.rigidbody.angularVelocity.z < -0.1f);
	}

	[Fact]
	public void DirectControlChosenOnTheGamesFirstFrameDrivesTheShip()
	{
		var ship = Test("Mover", "button Engines", "button >", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left");
		// The game is reloaded from the saved file, and F2 is pressed after a single frame.
		// PlayerShip is read again because the reload builds a new ship.
		SceneLoader.LoadGame(ship.Filepath, true);
		_host.Frames(1);

		Run("key F2", "hold W", "frames 25", "release W");
		Assert.True(GameLogic.Current.PlayerShip.rigidbody.velocity.y > 0.1f);
	}

	[Fact]
	public void BackFromDirectControlMovementModeHoldsTheShipWhereItIs()
	{
		var ship = Test("Mover", "button Engines", "button >", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left",
			"button <", "button <", "world 0.5 1.5", "click left");
		var cockpit = ship.Parts.GetPartAt(0, 0);
		// After F2 then F1, 150 frames pass. The cockpit must still sit within 0.05 of its built
		// position, cell (0, 0)'s centre.
		Run("key F2", "key F1", "frames 150");

		Assert.InRange(((Vector2)cockpit.transform.position - new Vector2(0.5f, 0.5f)).magnitude, 0f, 0.05f);
	}

	[Fact]
	public void CombatDragSelectsAGunAndRightClickAimsItAtTheSpawnedEnemysPart()
	{
		var ship = Test("Gunner", "button Weapons", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left");
		Run("button Spawn Enemy", "button Gunner", "frames 2");
		var enemy = ShipManager.AllShips.Single(s => s.Allegiance == 1);
		// The enemy appears at x 25 on the player's z.
		Assert.Equal(new Vector3(25, 0, enemy.transform.position.z), enemy.transform.position);
		// Once an enemy is spawned, the Spawn Enemy label is no longer drawn.
		Assert.Null(Label("Spawn Enemy"));
		// Each part's trim shows its ship's side.
		Assert.Equal(3, enemy.GetComponentsInChildren<AllegianceRecolorize>().Count(r => r.renderer.material.color == r.EnemyColor));
		Assert.Equal(3, ship.GetComponentsInChildren<AllegianceRecolorize>().Count(r => r.renderer.material.color == r.FriendlyColor));

		// Zoom out around the enemy to see both ships, select the right gun, right-click the
		// enemy cockpit.
		Run("world 12 0", "hold Minus", "frames 20", "release Minus");
		// The drag from x 0.6 to 1.9 covers only the gun at (1, 0). With the enemy at x 25, the
		// point 25.5 0.5 is its cockpit cell.
		Run("key F3", "wdrag left 0.6 0.1 1.9 0.9", "world 25.5 0.5", "click right");

		Assert.Same(enemy.Parts.GetPartAt(0, 0).GetTargetInfo(), ship.Parts.GetPartAt(1, 0).GetComponentInChildren<TurretBase>().ManualTarget);
		Assert.Null(ship.Parts.GetPartAt(-1, 0).GetComponentInChildren<TurretBase>().ManualTarget);
	}

	[Fact]
	public void RightClickOnAnAsteroidAimsTheSelectedGunAtItAndItFires()
	{
		var ship = Test("Gunner", "button Weapons", "world -0.5 0.5", "click left", "world 1.5 0.5", "click left");
		var gun = ship.Parts.GetPartAt(1, 0);
		// R spawns the asteroid at 6.5 0.5. The drag covers the gun at (1, 0) alone, and the right
		// click lands on the asteroid.
		Run("world 6.5 0.5", "key R", "key F3", "wdrag left 1.1 0.1 1.9 0.9", "world 6.5 0.5", "click right");

		var asteroid = Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Asteroid)).Cast<Asteroid>());
		Assert.Same(asteroid.GetComponent<Target>().GetTargetInfo(), gun.GetComponentInChildren<TurretBase>().ManualTarget);
		Assert.Null(ship.Parts.GetPartAt(-1, 0).GetComponentInChildren<TurretBase>().ManualTarget);
		Run("frames 60");
		// Sixty frames are enough for the gun to spend ammo on the asteroid.
		Assert.True(gun.CurAmmo < gun.MaxAmmo);
	}

	[Fact]
	public void AutoFireFiresTheGunsWithNoTargetUntilTurnedOff()
	{
		var gun = Scout().Parts.GetPartAt(1, -1);
		Run("frames 30");
		// With no target and auto fire off, 30 frames pass without a shot.
		Assert.Equal(0, GameLogic.Current.ShotsFired);

		Run("button Auto Fire", "frames 30");
		Assert.True(GameLogic.Current.ShotsFired > 0);
		Assert.True(gun.CurAmmo < gun.MaxAmmo);

		Run("button Auto Fire");
		int shots = GameLogic.Current.ShotsFired;
		Run("frames 30");
		Assert.Equal(shots, GameLogic.Current.ShotsFired);
	}

	[Fact]
	public void HoldingUSelectsOnlyTheIdlePersonWhoTakesTheRightClickedPartsOrder()
	{
		var ship = Scout();
		// The ammo bay holds two people: one manning it and one idle.
		var onBay = ship.People.Where(p => p.CurrentColRow == new ColRow(-1, -1)).ToArray();
		var crew = onBay.Single(p => p.CurrentOrder is CrewOrder);
		var idle = onBay.Single(p => p.CurrentOrder == null);

		// Holding U keeps the idle one alone in the drag selection. The right click on the bay
		// gives it the supply order, while the crew member keeps its post.
		Run("key F4", "hold U", "wdrag left -0.9 -0.9 -0.1 -0.1", "release U", "world -0.5 -0.5", "click right");

		Assert.IsType<AmmoSupplyOrder>(idle.CurrentOrder);
		Assert.IsType<CrewOrder>(crew.CurrentOrder);
	}

	[Fact]
	public void HoldingControlGivesTheOrderToOneSelectedPerson()
	{
		var ship = Scout();

		// The drag covers the whole ship. Control limits the move order to exactly one of the
		// selected people.
		Run("key F4", "wdrag left -1.9 -1.9 1.9 0.9", "hold LeftControl", "world 0.5 -0.5", "click right", "release LeftControl");

		Assert.Single(ship.People, p => p.CurrentOrder is MoveOrder);
	}

	[Fact]
	public void DeleteAndBackspaceDestroyThePartUnderTheMouseAndItsCrewDies()
	{
		var ship = Scout();
		// Delete takes hit points to 0 but leaves the structure at 1000. Backspace then destroys
		// the part.
		Run("world 1.5 -0.5", "key Delete");
		var gun = ship.Parts.GetPartAt(1, -1);
		Assert.Equal(0, gun.HitPoints);
		Assert.Equal(1000, gun.StructurePoints);

		Run("key Backspace", "frames 3");

		Assert.Null(ship.Parts.GetPartAt(1, -1));
		// Only the turret's crew member dies, and the body lies within half a cell of the turret's
		// centre.
		Assert.Equal(3, ship.People.Count);
		var dead = Assert.Single(DeadPerson.AllDeadPeople);
		Assert.InRange(((Vector2)dead.transform.position - new Vector2(1.5f, -0.5f)).magnitude, 0f, 0.5f);
	}

	[Fact]
	public void RSpawnsAnAsteroidAtTheMouseThatDamagesTheShipItHits()
	{
		var cockpit = Scout().Parts.GetPartAt(0, 0);
		// The asteroid appears within 0.01 of the mouse point.
		Run("world 0.5 3", "key R");
		var asteroid = Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Asteroid)).Cast<Asteroid>());
		Assert.InRange(((Vector2)asteroid.transform.position - new Vector2(0.5f, 3f)).magnitude, 0f, 0.01f);

		// At 5 units per second, the asteroid covers the 2.5 units down to the cockpit well within
		// 50 frames.
		asteroid.rigidbody.velocity = new Vector3(0, -5, 0);
		Run("frames 50");

		Assert.True(cockpit.HitPoints < 1000);
		Assert.True(cockpit.StructurePoints < 1000);
	}

	[Fact]
	public void ShipFlownIntoAnotherDamagesBoth()
	{
		// A 2x2 block: cockpit (0,0) and three corridors.
		var ship = Test("Block", "button Structure", "world 1.5 0.5", "click left", "world 0.5 -0.5", "click left", "world 1.5 -0.5", "click left");
		// The enemy copy of Block is spawned at x 25, straight ahead of the ship's +x velocity.
		Run("button Spawn Enemy", "button Block", "frames 2");
		var enemy = ShipManager.AllShips.Single(s => s.Allegiance == 1);

		ship.rigidbody.velocity = new Vector3(20, 0, 0);
		Run("frames 100");

		// The checks require a part that lost both hit points and structure points, on each ship.
		Assert.Contains(ship.Parts, p => p.HitPoints < 1000 && p.StructurePoints < 1000);
		Assert.Contains(enemy.Parts, p => p.HitPoints < 1000 && p.StructurePoints < 1000);
	}

	[Fact]
	public void BlackHoleAndAsteroidsCountDownAndComeWhenTheirTimeRunsOut()
	{
		// With no ship file set, the game loads without a player ship.
		GameLogic.LoadShipAtFilepath = null;
		EngineHost.LoadLevelNow("game");
		_host.Frames(1);
		var logic = GameLogic.Current;
		logic.TimeUntilBlackHole = 0.5f;
		logic.TimeUntilAsteroids = 1f;

		// Five frames take 0.1 s off each timer, at 0.02 s per frame, leaving .40 and .90.
		Run("frames 5");
		Assert.Equal("Black Hole appears in: .40", Label("Black Hole"));
		Assert.Equal("Asteroids appear in: .90", Label("Asteroids"));
		Assert.False(logic.BlackHole.gameObject.active);

		// After 30 frames, 0.6 s in total, the black hole's 0.5 s has run out but 0.4 s of the
		// asteroids' second remains.
		Run("frames 25");
		Assert.True(logic.BlackHole.gameObject.active);
		Assert.Equal("Black Hole is active!!!", Label("Black Hole"));
		Assert.False(logic.Asteroids.active);

		// After 55 frames, 1.1 s, the asteroids and every child under them are active.
		Run("frames 25");
		Assert.Equal("Asteroids are active!!!", Label("Asteroids"));
		Assert.True(logic.Asteroids.GetComponentsInChildren<Transform>().All(t => t.gameObject.active));
	}

	[Fact]
	public void ShipPacketsSentToAllReachThisPeerAtOnceAndBuildTheShip()
	{
		var ship = Scout();
		var views = ship.GetComponentsInChildren<NetworkView>();
		// Every view of the spawned ship got its own ID.
		Assert.Equal(views.Length, views.Select(v => v.viewID).Distinct().Count());

		var net = GameLogic.Current.networkView;
		// The file name comes from the name given in Test.
		string text = File.ReadAllText("Scout.ship");
		// The ship text is split at character 20 to check that the packets are joined back in
		// order.
		net.RPC("ShipStringPacketRPC", RPCMode.All, text.Substring(0, 20));
		net.RPC("ShipStringPacketRPC", RPCMode.All, text.Substring(20));
		// One new view ID is sent for each view on the original ship.
		var ids = views.Select(v => Network.AllocateViewID()).ToArray();
		foreach (var id in ids)
			net.RPC("ShipNvidRPC", RPCMode.All, id);
		// The finishing packet gives the copy its position and allegiance 2, which sets it apart
		// from the player's ship and from enemies.
		net.RPC("FinishedShipPacketsRPC", RPCMode.All, new Vector3(10, 5, 0), 2);

		var copy = ShipManager.AllShips.Single(s => s.Allegiance == 2);
		Assert.Equal(new Vector2(10, 5), (Vector2)copy.transform.position);
		Assert.Equal(ship.Parts.Select(p => p.OriginalPrefab.name + p.Column + p.Row).OrderBy(s => s),
			copy.Parts.Select(p => p.OriginalPrefab.name + p.Column + p.Row).OrderBy(s => s));
		// Both sequences are sorted by hash code, so the check requires the same set of IDs
		// whatever order they arrive in.
		Assert.Equal(ids.OrderBy(i => i.GetHashCode()), copy.GetComponentsInChildren<NetworkView>().Select(v => v.viewID).OrderBy(i => i.GetHashCode()));
	}
}
