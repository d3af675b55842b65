using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A ship's insides (parts grid, colliders, crew paths, ammo, repairs, splitting, thrusters),
/// on ships built from the host's part prefabs in the host's scenes.
/// </summary>
[Collection("engine")]
public class ShipTests
{
	private readonly Commands _host = new Commands(TextWriter.Null);

	public ShipTests()
	{
		Scenes.Register();
	}

	/// <summary>
	/// Loads the game scene and builds a ship at the origin from (prefab, column, row, rotation).
	/// </summary>
	private ShipManager GameShip(params (ShipPart Prefab, int Column, int Row, int Rotation)[] parts)
	{
		EngineHost.LoadLevelNow("game");
		_host.Frames(1);
		var ship = (ShipManager)OrderedBehavior.Instantiate(Scenes.EmptyShip);
		foreach (var p in parts)
			ship.Parts.InstantiatePart(p.Prefab, p.Column, p.Row, p.Rotation);
		_host.Frames(1);
		return ship;
	}

	/// <summary>
	/// Spawns one person on the part at a cell and gives them an order from that part's context
	/// or the given one, as a right-click in people mode does.
	/// </summary>
	private static Person Crew(ShipManager ship, int column, int row, Order order)
	{
		ship.Parts.GetPartAt(column, row).SpawnOnePerson();
		var person = ship.People.AllPeople.Last();
		person.CurrentOrder = order;
		return person;
	}

	[Fact]
	public void PlacedPartCoversItsCellsAndDeletingItCutsOffItsNeighbour()
	{
		// A 2x1 corridor, placed turned a quarter so it stands on (1,0) and (1,1); a corridor on
		// (1,2) touches only its top cell.
		var wide = EngineHost.BuildPrefab(() =>
		{
			var go = (GameObject)Object.Instantiate(Scenes.Corridor.gameObject);
			go.name = "Wide Corridor";
			go.GetComponent<ShipPart>().Width = 2;
			return go;
		}).GetComponent<ShipPart>();
		EngineHost.LoadLevelNow("builder");
		_host.Frames(2);
		var parts = BuilderUI.Current.Ship.Parts;
		parts.InstantiatePart(Scenes.Cockpit, 0, 0, 0);
		parts.InstantiatePart(wide, 1, 0, 1);
		parts.InstantiatePart(Scenes.Corridor, 1, 2, 0);

		Assert.Equal("Wide Corridor", parts.GetPartAt(1, 1).OriginalPrefab.name);
		Assert.Same(parts.GetPartAt(1, 0), parts.GetPartAt(1, 1));
		Assert.Null(parts.GetPartAt(2, 0));

		_host.Execute("world 1.5 0.5");
		_host.Execute("click right");
		_host.Frames(2);

		Assert.Null(parts.GetPartAt(1, 1));
		Assert.True(parts.GetPartAt(1, 2).IsInvalid);
		Assert.Contains(GUI.Drawn, c => c.Text == "Ship not contiguous.");
	}

	[Fact]
	public void PersonWalksAlongCorridorsAndCrewsTheOrderedPart()
	{
		var ship = GameShip((Scenes.Cockpit, 0, 0, 0), (Scenes.Corridor, 1, 0, 0), (Scenes.Corridor, 2, 0, 0), (Scenes.BulletTurret, 3, 0, 0));
		var turret = ship.Parts.GetPartAt(3, 0);
		Assert.False(turret.CanOperate);

		var person = Crew(ship, 1, 0, turret.GetContextOrder());
		_host.Frames(150);

		Assert.Equal(new ColRow(3, 0), person.CurrentColRow);
		Assert.True(turret.CanOperate);
	}

	[Fact]
	public void AmmoBayCrewCarriesAmmoToAGunThatHasFired()
	{
		// The gun's crew stands on it, so the gun is crewed before the bay can supply it.
		var ship = GameShip((Scenes.Cockpit, 0, 0, 0), (Scenes.Corridor, 1, 0, 0), (Scenes.BulletTurret, 2, 0, 0), (Scenes.AmmoBay, 3, 0, 0));
		var gun = ship.Parts.GetPartAt(2, 0);
		var bay = ship.Parts.GetPartAt(3, 0);
		Crew(ship, 2, 0, gun.GetContextOrder());
		Crew(ship, 1, 0, bay.GetContextOrder());
		Crew(ship, 1, 0, new AmmoSupplyOrder(bay));
		gun.CurAmmo = 4;

		_host.Frames(300);

		Assert.Same(bay, gun.CurrentAmmoSupplier);
		Assert.True(gun.CurAmmo > 4);
	}

	[Fact]
	public void RepairBayCrewRepairsADamagedPart()
	{
		// The ammo bay has no crew, so it stays out of the suppliers once repaired.
		var ship = GameShip((Scenes.Cockpit, 0, 0, 0), (Scenes.Corridor, 1, 0, 0), (Scenes.RepairBay, 2, 0, 0), (Scenes.AmmoBay, 1, 1, 0));
		var bay = ship.Parts.GetPartAt(2, 0);
		Crew(ship, 1, 0, bay.GetContextOrder());
		Crew(ship, 1, 0, new RepairOrder(bay));
		ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, 0, 0, 600, 0);
		ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, 1, 1, 1000, 0);
		Assert.Equal(400, ship.Parts.GetPartAt(0, 0).HitPoints);

		_host.Frames(300);

		Assert.Equal(1000, ship.Parts.GetPartAt(0, 0).HitPoints);
		Assert.Equal(1000, ship.Parts.GetPartAt(1, 1).HitPoints);
		Assert.Empty(ship.Parts.PartsNeedingRepairs);
		Assert.Empty(ship.Parts.PartsSupplyingAmmo);
	}

	[Fact]
	public void BulletOnTheSeamOfTwoCollidersHitsOnce()
	{
		// Column 0 is two cells high and (1,0) one, so their boxes meet at x = 1 along the bottom.
		var ship = GameShip((Scenes.Corridor, 0, 0, 0), (Scenes.Corridor, 0, 1, 0), (Scenes.Corridor, 1, 0, 0));
		var prefab = Scenes.BulletTurret.GetComponentInChildren<BulletTurret>().BulletPrefab;
		var bullet = (Bullet)OrderedBehavior.Instantiate(prefab, new Vector3(1f, -0.5f, 0f), Quaternion.identity);
		bullet.ConstantVelocity = new Vector3(0f, 5f, 0f);

		_host.Frames(10);

		Assert.Equal(2, ship.GetComponentsInChildren<CombinedPartCollider>().Length);
		Assert.Equal(10, ship.Parts.Sum(p => 1000 - p.HitPoints));
	}

	[Fact]
	public void ShipWhoseMiddlePartIsDestroyedSplitsInTwo()
	{
		var ship = GameShip((Scenes.Cockpit, 0, 0, 0), (Scenes.Corridor, 1, 0, 0), (Scenes.Corridor, 2, 0, 0));

		ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, 1, 0, 1000, 1000);
		_host.Frames(3);

		var other = Assert.Single(ShipManager.AllShips, s => s != ship);
		Assert.Equal(new[] { "Cockpit" }, ship.Parts.Select(p => p.OriginalPrefab.name));
		Assert.Equal(new[] { new ColRow(0, 0) }, ship.GetComponentsInChildren<CombinedPartCollider>().SelectMany(c => c.ColRowGrid()));
		Assert.Equal(new[] { new ColRow(2, 0) }, other.GetComponentsInChildren<CombinedPartCollider>().SelectMany(c => c.ColRowGrid()));
		Assert.NotNull(other.rigidbody);
	}

	[Fact]
	public void ThrustersGiveTheRequestedAccelerationAsFarAsTheyCan()
	{
		// One thruster behind the cockpit, turned to push along +x through the centre of mass.
		var ship = GameShip((Scenes.Cockpit, 0, 0, 0), (Scenes.Thruster, -1, 0, 2));
		var controller = ship.GetComponentInChildren<ThrusterController>();

		// Mass 2 and thrust 1: at most 0.5 along x, nothing along y.
		Vector3 given = controller.SetDesiredSRA(new Vector3(1f, 0.25f, 0f));
		Assert.Equal(0.5f, given.x, 3);
		Assert.Equal(0f, given.y, 3);
		Assert.Equal(0f, given.z, 3);

		_host.Frames(1);
		Assert.Equal(0.5f * Time.fixedDeltaTime, ship.rigidbody.velocity.x, 3);
	}
}
