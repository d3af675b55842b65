using System;
using UnityEngine;

/// <summary>
/// The scene contents and prefabs the engine would load from its asset files, in their plainest
/// working form: scenes "main menu", "builder" and "game", and the prefabs <see cref="Constants"/>
/// points at. Art is a blank placeholder: materials and textures carry a name and nothing more.
/// </summary>
public static class Scenes
{
	private static bool _registered;

	/// <summary>
	/// Part prefabs, by the names ship files store.
	/// </summary>
	public static ShipPart Cockpit, Corridor, Thruster, BulletTurret, BeamTurret, AmmoBay, RepairBay;

	public static ShipManager EmptyShip;

	private static Person Person;
	private static Rigidbody DeadPerson;
	private static Bullet Bullet;
	private static Beam Beam;
	private static Asteroid Asteroid;
	private static Transform MoveTo;
	private static Transform MoveShadow;

	/// <summary>
	/// Spawn point of player 0 in the game scene; player 1's is 25 units to its right.
	/// </summary>
	public static readonly Vector3 SpawnPoint0 = new Vector3(0, 0, 0);
	private static readonly Vector3 SpawnPoint1 = new Vector3(25, 0, 0);

	/// <summary>
	/// Registers the input table, the prefabs and the three scenes with the engine stand-in (once).
	/// </summary>
	public static void Register()
	{
		if (_registered)
			return;
		_registered = true;

		RegisterInput();
		BuildPrefabs();

		EngineHost.RegisterScene("main menu", BuildMainMenu);
		EngineHost.RegisterScene("builder", BuildBuilder);
		EngineHost.RegisterScene("game", BuildGame);
	}

	/// <summary>
	/// The axes and buttons of the engine's input settings.
	/// </summary>
	private static void RegisterInput()
	{
		Input.SetAxis("Camera Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow);
		Input.SetAxis("Camera Vertical", KeyCode.DownArrow, KeyCode.UpArrow);
		// The axis scales the view's size, so + (the = key) gives -1 and zooms in.
		Input.SetAxis("Camera Zoom", KeyCode.Equals, KeyCode.Minus);
		Input.SetButton("Follow Mode", KeyCode.F);
		// Both sticks read the same keys, so W/S and A/D translate without turning (PlayerInput
		// turns by the difference of the two sticks' Y).
		Input.SetAxis("Joystick 1 X", KeyCode.A, KeyCode.D);
		Input.SetAxis("Joystick 1 Y", KeyCode.S, KeyCode.W);
		Input.SetAxis("Joystick 2 X", KeyCode.A, KeyCode.D);
		Input.SetAxis("Joystick 2 Y", KeyCode.S, KeyCode.W);
		Input.SetAxis("Ship Horizontal", KeyCode.None, KeyCode.None);
		Input.SetAxis("Ship Vertical", KeyCode.None, KeyCode.None);
		Input.SetAxis("Ship Torque", KeyCode.E, KeyCode.Q);
	}

	#region Placeholders

	/// <summary>
	/// A blank material with a name.
	/// </summary>
	private static Material Mat(string name)
	{
		var mat = new Material(Shader.Find("Diffuse"));
		mat.name = name;
		return mat;
	}

	/// <summary>
	/// A blank texture with a name; icons are found on screen by it.
	/// </summary>
	private static Texture Tex(string name)
	{
		var tex = new Texture2D(1, 1);
		tex.name = name;
		return tex;
	}

	private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	private static Renderer AddRenderer(GameObject go, string materialName)
	{
		var ren = go.AddComponent<MeshRenderer>();
		ren.sharedMaterial = Mat(materialName);
		return ren;
	}

	/// <summary>
	/// A round body that moves in the XY plane without gravity.
	/// </summary>
	private static Rigidbody AddBody(GameObject go, float radius)
	{
		var body = go.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
		go.AddComponent<SphereCollider>().radius = radius;
		return body;
	}

	private static DamageInfo Damage(int operational, int structural)
	{
		var info = new DamageInfo();
		info.OperationalDamage = operational;
		info.StructuralDamage = structural;
		return info;
	}

	#endregion

	#region Prefabs

	private static void BuildPrefabs()
	{
		MoveTo = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Move To");
			go.transform.position = new Vector3(0, 0, -0.5f);
			AddRenderer(go, "Move To");
			return go;
		}).transform;

		MoveShadow = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Move Shadow");
			AddRenderer(go, "Move Shadow");
			return go;
		}).transform;

		DeadPerson = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Dead Person");
			go.transform.position = new Vector3(0, 0, -0.2f);
			go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			go.AddComponent<NetworkView>();
			go.AddComponent<DeadPerson>();
			AddRenderer(go, "Dead Person");
			AddBody(go, 0.5f);
			return go;
		}).GetComponent<Rigidbody>();

		Person = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Person");
			go.transform.position = new Vector3(0, 0, -0.2f);
			go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			go.AddComponent<NetworkView>();
			go.AddComponent<NetworkTransform>();
			var person = go.AddComponent<Person>();
			var idle = Mat("Person Idle");
			AddRenderer(go, "Person Idle").sharedMaterial = idle;
			person.IdleMaterial = idle;
			person.OrderedMaterial = Mat("Person Ordered");
			person.SelectionBox = Mat("Person Selection Box");
			person.PathLine = Mat("Person Path Line");
			person.DeadInSpacePrefab = DeadPerson;
			var ammo = Child(go, "Carried Ammo", Vector3.zero);
			AddRenderer(ammo, "Carried Ammo");
			person.CarriedAmmo = ammo;
			var repair = Child(go, "Carried Repair", Vector3.zero);
			AddRenderer(repair, "Carried Repair");
			person.CarriedRepair = repair;
			return go;
		}).GetComponent<Person>();

		Bullet = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Bullet");
			var bullet = go.AddComponent<Bullet>();
			bullet.HitStructure = Damage(10, 10);
			bullet.HitOperationalPart = Damage(10, 10);
			bullet.PenetratingStructure = Damage(10, 10);
			bullet.PenetratingOperationalPart = Damage(10, 10);
			bullet.FinishedPenetrating = Damage(10, 10);
			AddRenderer(go, "Bullet");
			AddBody(go, 0.1f);
			return go;
		}).GetComponent<Bullet>();

		Beam = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Beam");
			var beam = go.AddComponent<Beam>();
			// A beam deals its damage times the frame time each step, so it needs more per hit
			// than a bullet to deal any.
			beam.HitStructure = Damage(100, 100);
			beam.HitOperationalPart = Damage(100, 100);
			beam.PenetratingStructure = Damage(100, 100);
			beam.PenetratingOperationalPart = Damage(100, 100);
			beam.FinishedPenetrating = Damage(100, 100);
			var sprite = Child(go, "Beam Sprite", Vector3.zero);
			AddRenderer(sprite, "Beam");
			beam.BeamSprite = sprite.transform;
			return go;
		}).GetComponent<Beam>();

		Asteroid = EngineHost.BuildPrefab(() => NewAsteroid("Asteroid")).GetComponent<Asteroid>();

		Cockpit = Part("Cockpit", 100, (go, part) =>
		{
			part.MinCrew = 1;
			part.PeopleToSpawn = 1;
			// The first part has nothing to stand beside.
			part.RequireAdjacency = false;
			part.LimitByType = PartLimitType.Bridge;
			part.Description = "Commands the ship. Every ship needs exactly one.";
			go.AddComponent<NetworkView>();
			go.AddComponent<Bridge>();
			go.AddComponent<ThrusterController>();
			var input = go.AddComponent<PlayerInput>();
			input.Part = part;
			input.MoveToPrefab = MoveTo;
			input.CombatSelectionRectOutline = Mat("Combat Selection Outline");
			input.CombatSelectionRectFill = Mat("Combat Selection Fill");
			input.CombatCursorCrosshair = Mat("Combat Crosshair");
			input.PeopleSelectionRectOutline = Mat("People Selection Outline");
			input.PeopleSelectionRectFill = Mat("People Selection Fill");
			input.PeopleCursorCrosshair = Mat("People Crosshair");
		});

		Corridor = Part("Corridor", 10, (go, part) =>
		{
			part.Description = "Hull that the crew walks through.";
		});

		Thruster = Part("Thruster", 30, (go, part) =>
		{
			part.LimitByType = PartLimitType.Thruster;
			// At rotation 0 the nozzle points right (+x) and the cell beside it stays free.
			part.ProhibitRight = 1;
			part.Description = "Pushes the ship away from its nozzle.";
			go.AddComponent<NetworkView>();
			var thruster = go.AddComponent<Thruster>();
			thruster.Part = part;
			thruster.FlameEmitter = go.AddComponent<ParticleEmitter>();
		});

		BulletTurret = Part("Bullet Turret", 60, (go, part) =>
		{
			part.Description = "Fires bullets at enemies in range.";
			var turret = AddTurret<BulletTurret>(go, part, "Bullet Turret Barrel");
			turret.BulletPrefab = Bullet;
			turret.BulletSpawn = Child(turret.gameObject, "Bullet Spawn", new Vector3(0.8f, 0, 0)).transform;
		});

		BeamTurret = Part("Beam Turret", 80, (go, part) =>
		{
			part.Description = "Burns enemies in range with a beam.";
			var turret = AddTurret<BeamTurret>(go, part, "Beam Turret Barrel");
			turret.BeamPrefab = Beam;
			// The beam runs along its parent's up; the turret aims along its own x.
			var beamParent = Child(turret.gameObject, "Beam Parent", new Vector3(0.8f, 0, 0));
			beamParent.transform.localEulerAngles = new Vector3(0, 0, -90);
			turret.BeamParent = beamParent.transform;
		});

		AmmoBay = Part("Ammo Bay", 40, (go, part) =>
		{
			part.MinCrew = 1;
			part.PeopleToSpawn = 2;
			part.IsAmmoSupplier = true;
			part.Description = "Its crew carries ammunition to the guns.";
		});

		RepairBay = Part("Repair Bay", 40, (go, part) =>
		{
			part.MinCrew = 1;
			part.PeopleToSpawn = 2;
			part.IsRepairSupplier = true;
			part.Description = "Its crew repairs damaged parts.";
		});

		EmptyShip = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject("Ship");
			go.AddComponent<NetworkView>();
			go.AddComponent<ShipManager>();
			Child(go, "Parts", Vector3.zero).AddComponent<PartManager>();
			Child(go, "Colliders", Vector3.zero).AddComponent<ColliderManager>();
			Child(go, "People", Vector3.zero).AddComponent<PeopleManager>();
			return go;
		}).GetComponent<ShipManager>();
	}

	/// <summary>
	/// A 1x1 part prefab with the given name and cost, its builder shadow, and what
	/// <paramref name="setup"/> adds.
	/// </summary>
	private static ShipPart Part(string name, int cost, Action<GameObject, ShipPart> setup)
	{
		var shadow = EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject(name + " Shadow");
			go.AddComponent<BuilderShadow>();
			AddRenderer(go, name + " Shadow");
			return go;
		}).GetComponent<BuilderShadow>();

		return EngineHost.BuildPrefab(() =>
		{
			var go = new GameObject(name);
			AddRenderer(go, name);
			var part = go.AddComponent<ShipPart>();
			part.Cost = cost;
			part.AmmoIndicators = new GameObject[0];
			part.BuilderShadow = shadow;
			part.MoveShadow = MoveShadow;
			part.SelectionBox = Mat("Part Selection Box");
			part.StructureMaterial = Mat(name + " Structure");
			part.BuilderIcon = Tex(name);
			// A trim in the ship's allegiance colour; the part's own renderer shows its damage.
			var trim = Child(go, "Allegiance Trim", new Vector3(0, 0, -0.05f));
			AddRenderer(trim, "Allegiance Trim");
			trim.AddComponent<AllegianceRecolorize>().Part = part;
			setup(go, part);
			return go;
		}).GetComponent<ShipPart>();
	}

	/// <summary>
	/// A crewed turret part's turret: a child with its barrel and the turret component.
	/// </summary>
	private static T AddTurret<T>(GameObject go, ShipPart part, string barrelName) where T : TurretBase
	{
		part.MinCrew = 1;
		part.PeopleToSpawn = 1;
		part.MaxAmmo = 10;
		part.IsSelectable = true;
		var turretGo = Child(go, "Turret", new Vector3(0, 0, -0.1f));
		turretGo.AddComponent<NetworkView>();
		AddRenderer(turretGo, barrelName);
		var turret = turretGo.AddComponent<T>();
		turret.Part = part;
		turret.TargetLine = Mat("Target Line");
		return turret;
	}

	/// <summary>
	/// An asteroid; scene asteroids start inactive (<paramref name="active"/> false) until the
	/// field is activated.
	/// </summary>
	private static GameObject NewAsteroid(string name, bool active = true)
	{
		var go = new GameObject(name);
		go.active = active;
		go.layer = 12;
		go.AddComponent<NetworkView>();
		go.AddComponent<Asteroid>();
		go.AddComponent<Target>();
		AddRenderer(go, "Asteroid");
		// Heavy enough that a ship flying into it takes damage.
		AddBody(go, 0.5f).mass = 100;
		return go;
	}

	#endregion

	#region Scenes

	/// <summary>
	/// A scene object; built while the scene loads, it wakes once the whole scene is there, and
	/// an inactive one (<paramref name="active"/> false) when it is activated.
	/// </summary>
	private static GameObject SceneObject(string name, Action<GameObject> setup, bool active = true)
	{
		var go = new GameObject(name);
		setup(go);
		go.active = active;
		return go;
	}

	private static void AddController()
	{
		SceneObject("Ordered Behavior Controller", go => go.AddComponent<OrderedBehaviorController>());
	}

	private static void AddConstants()
	{
		SceneObject("Constants", go =>
		{
			var constants = go.AddComponent<Constants>();
			constants.Parts = new[] { Cockpit, Corridor, Thruster, BulletTurret, BeamTurret, AmmoBay, RepairBay };
			constants.EmptyShipPrefab = EmptyShip;
			constants.PersonPrefab = Person;
		});
	}

	/// <summary>
	/// The main camera (tagged MainCamera, with the camera controller and the grid) and the
	/// background camera behind it.
	/// </summary>
	private static void AddCameras()
	{
		var background = SceneObject("Background Camera", go =>
		{
			AddCamera(go);
			go.AddComponent<BackgroundRenderer>().Background = Mat("Background");
		});

		SceneObject("Main Camera", go =>
		{
			go.tag = "MainCamera";
			AddCamera(go);
			go.AddComponent<CameraController>().BackgroundCamera = background.GetComponent<Camera>();
			var grid = go.AddComponent<GridRenderer>();
			grid.LineMaterial = Mat("Grid Line");
			grid.OriginLineMaterial = Mat("Grid Origin Line");
			grid.BorderLineMaterial = Mat("Grid Border Line");
		});
	}

	/// <summary>
	/// An orthographic camera at z = -10 that shows 10 units above and below its centre.
	/// </summary>
	private static void AddCamera(GameObject go)
	{
		go.transform.position = new Vector3(0, 0, -10);
		var cam = go.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 10;
	}

	private static void BuildMainMenu()
	{
		AddController();
		SceneObject("Main Camera", go =>
		{
			go.tag = "MainCamera";
			AddCamera(go);
		});
		SceneObject("Main Menu", go => go.AddComponent<MainMenuUI>());
	}

	private static void BuildBuilder()
	{
		AddController();
		AddConstants();
		AddCameras();
		SceneObject("Builder UI", go =>
		{
			var ui = go.AddComponent<BuilderUI>();
			ui.DeletePartTexture = Tex("Delete Part");
			ui.AddPersonTexture = Tex("Add Person");
			ui.DeletePersonTexture = Tex("Delete Person");
			ui.PartCategories = new[]
			{
				Category("Command", "Cockpits that control the ship.", Cockpit),
				Category("Structure", "Corridors that hold the ship together.", Corridor),
				Category("Engines", "Thrusters that move the ship.", Thruster),
				Category("Weapons", "Turrets that fire on enemies.", BulletTurret, BeamTurret),
				Category("Support", "Bays that supply ammunition and repairs.", AmmoBay, RepairBay),
			};
		});
	}

	private static BuilderUI.PartCategory Category(string name, string description, params ShipPart[] parts)
	{
		var category = new BuilderUI.PartCategory();
		category.Name = name;
		category.Description = description;
		category.Parts = parts;
		return category;
	}

	private static void BuildGame()
	{
		AddController();
		AddConstants();
		AddCameras();

		var blackHole = SceneObject("Black Hole", go =>
		{
			go.transform.position = new Vector3(0, 40, 0);
			go.AddComponent<NetworkView>();
			go.AddComponent<BlackHole>();
			AddRenderer(go, "Black Hole");
		}, false);

		var asteroids = SceneObject("Asteroids", go =>
		{
			for (int i = 0; i < 4; ++i)
			{
				var asteroid = NewAsteroid("Asteroid " + i, false);
				asteroid.transform.parent = go.transform;
				asteroid.transform.localPosition = new Vector3(-30 + 4 * i, -20 + 3 * i, 0);
			}
		}, false);

		SceneObject("Spawn Point 0", go =>
		{
			go.transform.position = SpawnPoint0;
			go.AddComponent<SpawnPoint>().PlayerNumber = 0;
		});
		SceneObject("Spawn Point 1", go =>
		{
			go.transform.position = SpawnPoint1;
			go.AddComponent<SpawnPoint>().PlayerNumber = 1;
		});

		SceneObject("Game Logic", go =>
		{
			go.AddComponent<NetworkView>();
			var logic = go.AddComponent<GameLogic>();
			logic.BlackHole = blackHole.GetComponent<BlackHole>();
			logic.Asteroids = asteroids;
		});

		// Shows the whole field: both spawn points, the black hole and the asteroids.
		var minimap = SceneObject("Minimap Camera", go =>
		{
			AddCamera(go);
			go.GetComponent<Camera>().orthographicSize = 50;
			go.AddComponent<MinimapCamera>().ViewRectMaterial = Mat("Minimap View Rect");
		});

		SceneObject("Game UI", go =>
		{
			go.AddComponent<NetworkView>();
			var ui = go.AddComponent<GameUI>();
			ui.AsteroidPrefab = Asteroid;
			ui.MinimapCamera = minimap.GetComponent<MinimapCamera>();
		});
	}

	#endregion
}
