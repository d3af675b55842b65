/*
 * Draws the in-game interface on every GUI pass: a top bar whose controls depend on the current
 * mode and on test mode, a translucent lower area with hints and countdowns, and the minimap
 * texture in the bottom-right corner. It reads and writes state held on GameLogic.Current, such as
 * the player ship, AutoFire and the black hole and asteroid timers, and it writes the player
 * ship's input mode back on each pass. In test mode, Update0 adds debug keys that spawn an
 * asteroid on every peer and damage the part under the cursor. Spawn-enemy mode lists .ship files
 * and returns to normal mode after one is picked.
 */
using UnityEngine;
using System;
using System.IO;
using Halfling;

/// <summary>
/// User interface elements that appear only in the Game scene.
/// </summary>
[AddComponentMenu("Game/Game UI")]
public class GameUI : UIBase
{
	/// <summary>
	/// Used both for its z depth when placing a debug asteroid and as the template that
	/// InstantiateAsteroidRPC clones.
	/// </summary>
	public Asteroid AsteroidPrefab;
	public MinimapCamera MinimapCamera;

	/// <summary>
	/// Only one GameUI can be running throughout Application's lifetime.
	/// </summary>
	public static GameUI Current { get; private set; }

	/// <summary>
	/// Recomputed from the top bar rectangle on each Repaint event; the spawn-enemy buttons can
	/// also set it to true later in the same pass.
	/// </summary>
	public bool IsMouseOver { get; private set; }

	/// <summary>
	/// Height of the top bar in pixels; the lower area starts below it and tooltips are pushed down
	/// by it.
	/// </summary>
	public float TopbarHeight = 25f;

	/// <summary>
	/// Selects which pair of top-bar and lower-area drawing methods OnGUI calls.
	/// </summary>
	private UIMode _mode;
	/// <summary>
	/// Once set, the Spawn Enemy button is hidden for the rest of this component's life.
	/// </summary>
	private bool _enemySpawned = false;

	public override void OnEnable()
	{
		base.OnEnable();

		if (Current == null)
			Current = this;
	}

	public override void OnDisable()
	{
		base.OnDisable();

		if (Current == this)
			Current = null;
	}

	public override void Update0()
	{
		base.Update0();

		// Debug functions
		if (GameLogic.IsTestMode)
		{
			if (Input.GetKeyDown(KeyCode.R))
			{
				// Instantiate asteroid at mouse cursor.
				Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				pos.z = this.AsteroidPrefab.transform.position.z;
				// The view ID is allocated once here and sent with the RPC, so every peer's copy
				// of the asteroid gets the same network identity.
				NetworkViewID id = Network.AllocateViewID();
				// RPCMode.All also runs the RPC on this machine, so the local asteroid is created
				// the same way as the remote ones.
				networkView.RPC("InstantiateAsteroidRPC", RPCMode.All, pos, Quaternion.identity, id);
			}

			if ((Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) && GameLogic.Current.PlayerShip != null)
			{
				// Damage or destroy part at mouse cursor.
				PartManager parts = GameLogic.Current.PlayerShip.Parts;
				ColRow at = GameLogic.Current.PlayerShip.ColRowAtScreenPoint(Input.mousePosition);
				ShipPart part = parts.GetPartAt(at);
				if (part != null)
				{
					if (part.HitPoints > 0)
					{
						// The first press sends the part's current hit points, e.g. a part with 40
						// sends (column, row, 40, 0).
						part.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, part.Column, part.Row, part.HitPoints, 0);
					}
					else
					{
						// Once HitPoints is 0, a later press sends the part's StructurePoints in
						// the last slot instead.
						part.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, part.Column, part.Row, 0, part.StructurePoints);
					}
				}
			}
		}
	}

	public override void OnGUI()
	{
		// Top bar
		Rect topbarRect = new Rect(0, 0, Screen.width, TopbarHeight);
		GUI.Box(topbarRect, string.Empty);

		GUILayout.BeginArea(topbarRect);
		GUILayout.BeginHorizontal();
		{
			// Testing only on Repaint keeps layout and input events from changing the value
			// partway through a frame.
			if (Event.current.type == EventType.Repaint)
			{
				this.IsMouseOver = topbarRect.Contains(Event.current.mousePosition);
			}

			switch (_mode)
			{
				case UIMode.Normal: this.OnTopbarModeNormal(); break;
				case UIMode.SpawnEnemy: this.OnTopbarModeSpawnEnemy(); break;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();

		// Lower content
		Rect lowerRect = new Rect(0, TopbarHeight, Screen.width, Screen.height - TopbarHeight);
		// The lower area spans the whole screen width below the top bar.
		GUILayout.BeginArea(lowerRect);
		{
			switch (_mode)
			{
				case UIMode.Normal: this.OnLowerModeNormal(); break;
				case UIMode.SpawnEnemy: this.OnLowerModeSpawnEnemy(); break;
			}
		}
		GUILayout.EndArea();

		if (this.MinimapCamera != null)
		{
			// Anchored to the bottom-right corner, sized by the minimap camera, and drawn from
			// that camera's render texture.
			Rect minRect = new Rect(Screen.width - this.MinimapCamera.MinimapWidth, Screen.height - this.MinimapCamera.MinimapHeight, this.MinimapCamera.MinimapWidth, this.MinimapCamera.MinimapHeight);
			GUI.DrawTexture(minRect, this.MinimapCamera.camera.targetTexture);
		}

		base.OnGUI();
	}

	public void OnTopbarModeNormal()
	{
		// Return or quit
		if (GameLogic.IsTestMode)
		{
			if (GUILayout.Button("Return to Builder"))
			{
				// Passes the ship's file path back to the builder, or null when no player ship
				// exists.
				SceneLoader.LoadBuilder(GameLogic.Current.PlayerShip != null ? GameLogic.Current.PlayerShip.Filepath : null);
			}
			this.Tooltip("Stop testing and return to the builder.");
		}
		else
		{
			if (GUILayout.Button("Quit"))
			{
				SceneLoader.LoadMainMenu();
			}
			this.Tooltip("Quit the game and return to the main menu.");
		}

		// Spawn enemy
		if (GameLogic.IsTestMode && !_enemySpawned)
		{
			if (GUILayout.Button("Spawn Enemy"))
			{
				_mode = UIMode.SpawnEnemy;
			}
			this.Tooltip("Spawn an enemy that does nothing but fire at you if you come near.");
		}

		// Toggle auto fire (only valid for Game)
		if (GameLogic.IsTestMode)
		{
			GameLogic.Current.AutoFire = GUILayout.Toggle(GameLogic.Current.AutoFire, "Auto Fire");
			this.Tooltip("When enabled, all weapons will fire constantly.");
		}

		// Toggle input modes
		if (GameLogic.Current.PlayerShip != null
			&& GameLogic.Current.PlayerShip.PlayerInput != null)
		{
			PlayerInputMode playerInputMode = GameLogic.Current.PlayerShip.PlayerInput.Mode;
			// Treating None as Movement means one of the four buttons always shows as selected.
			if (playerInputMode == PlayerInputMode.None)
			{
				playerInputMode = PlayerInputMode.Movement;
			}

			// Each toggle's state is computed from the local variable as already changed by
			// earlier toggles, so clicking any button, before or after the active one, leaves only
			// the clicked mode set.
			if (GUILayout.Toggle(playerInputMode == PlayerInputMode.Movement, "Movement", "Button")) { playerInputMode = PlayerInputMode.Movement; }
			this.Tooltip("Allows you to move your ship by clicking on a destination. (F1)");

			if (GUILayout.Toggle(playerInputMode == PlayerInputMode.DirectControl, "Direct Control", "Button")) { playerInputMode = PlayerInputMode.DirectControl; }
			this.Tooltip("Allows you to move your ship using the keyboard or a gamepad. (F2)");

			if (GUILayout.Toggle(playerInputMode == PlayerInputMode.Combat, "Combat", "Button")) { playerInputMode = PlayerInputMode.Combat; }
			this.Tooltip("Allows you to control your ship's weapons. (F3)");

			if (GUILayout.Toggle(playerInputMode == PlayerInputMode.People, "People", "Button")) { playerInputMode = PlayerInputMode.People; }
			this.Tooltip("Allows you to give orders to your crew. (F4)");

			// Function keys are checked after the buttons, so F1 to F4 override a click in the
			// same event.
			if (Event.current.type == EventType.keyDown)
			{
				if (Event.current.keyCode == KeyCode.F1) playerInputMode = PlayerInputMode.Movement;
				else if (Event.current.keyCode == KeyCode.F2) playerInputMode = PlayerInputMode.DirectControl;
				else if (Event.current.keyCode == KeyCode.F3) playerInputMode = PlayerInputMode.Combat;
				else if (Event.current.keyCode == KeyCode.F4) playerInputMode = PlayerInputMode.People;
			}

			// Written back on every GUI pass, even when nothing changed.
			GameLogic.Current.PlayerShip.PlayerInput.Mode = playerInputMode;
		}

		// Toggle help tips
		Settings.ShowHints = GUILayout.Toggle(Settings.ShowHints, "?", "Button");
		this.Tooltip("When enabled, shows instructional hints.");
	}

	public void OnTopbarModeSpawnEnemy()
	{
		if (GUILayout.Button("Cancel", GUILayout.Width(150)))
		{
			_mode = UIMode.Normal;
		}
	}

	public void OnLowerModeNormal()
	{
		Color prevColor = GUI.color;

		Color lowerColor = prevColor;
		// The hints and countdowns are drawn at 66% opacity; the previous color is restored at the
		// end of the method.
		lowerColor.a = 0.66f;
		GUI.color = lowerColor;

		// Hints
		if (Settings.ShowHints)
		{
			GUILayout.Label(
				"Use the arrow keys or click-and-drag the middle mouse button to pan the view.\r\nUse the mouse scroll wheel or +/- keys to zoom in and out.\r\nPress F to focus the camera on your ship."
				);

			if (GameLogic.Current.PlayerShip != null
				&& GameLogic.Current.PlayerShip.PlayerInput != null)
			{
				switch (GameLogic.Current.PlayerShip.PlayerInput.Mode)
				{
					case PlayerInputMode.Movement:
						GUILayout.Label(
							"Left-click to move your ship to a location.\nLeft-click-and-drag to change orientation."
							);
						GUILayout.Label(
							"Right-click on a target to command all weapons to fire on it."
							);
						break;
					case PlayerInputMode.DirectControl:
						GUILayout.Label(
							"Use the WASDQE keys or a gamepad to maneuver your ship."
							);
						GUILayout.Label(
							"Right-click on a target to command all weapons to fire on it."
							);
						break;
					case PlayerInputMode.Combat:
						GUILayout.Label(
							"Left-click-and-drag to select weapons."
							);
						GUILayout.Label(
							"Right-click on a target to command the selected weapons to fire on it."
							);
						break;
					case PlayerInputMode.People:
						GUILayout.Label(
							"Left-click-and-drag to select people. Hold U to select only people without orders."
							);
						GUILayout.Label(
							"Right-click on a part to order the selected people to it."
							);
						break;
				}
			}

			if (GameLogic.IsTestMode)
			{
				GUILayout.Label(
					"Press R to spawn an asteroid at the mouse cursor."
					);
			}
		}

		// Black hole info
		if (GameLogic.Current.BlackHole != null)
		{
			float remain = GameLogic.Current.TimeRemainingUntilBlackHole;
			// The remaining time is TimeUntilBlackHole minus the time since GameLogic's StartTime,
			// so the label switches by elapsed time alone, not by whether the object is actually
			// active.
			if (remain > 0)
			{
				// The ".00" format always shows two decimals, e.g. 12.3 becomes "12.30" and 0.5
				// becomes ".50".
				GUILayout.Label("Black Hole appears in: " + remain.ToString(".00"));
			}
			else
			{
				GUILayout.Label("Black Hole is active!!!");
			}
		}

		// Asteroid info
		if (GameLogic.Current.Asteroids != null)
		{
			float remain = GameLogic.Current.TimeRemainingUntilAsteroids;
			if (remain > 0)
			{
				GUILayout.Label("Asteroids appear in: " + remain.ToString(".00"));
			}
			else
			{
				GUILayout.Label("Asteroids are active!!!");
			}
		}

		GUI.color = prevColor;
	}

	public void OnLowerModeSpawnEnemy()
	{
		// The working directory is scanned, without subfolders, for .ship files on every OnGUI
		// call while this mode is open.
		foreach (var filepath in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.ship"))
		{
			AbsolutePath path = new AbsolutePath(filepath);

			if (GUILayout.Button(path.FilenameWithoutExtension, GUILayout.Width(125)))
			{
				// The enemy uses player number 1's spawn point, or the origin if none is
				// registered, with allegiance 1, and SpawnLocalShip also sends it to any connected
				// clients.
				GameLogic.Current.SpawnLocalShip(path, 1, 1);
				_mode = UIMode.Normal;
				_enemySpawned = true;
			}

			// This runs after the top bar's repaint check, so hovering these buttons also counts
			// as the mouse being over the UI.
			if (MouseOverLastLayoutControl()) this.IsMouseOver = true;
		}
	}

	protected void Tooltip(string text)
	{
		// Places tooltips below the control, shifted down by the top bar height.
		this.Tooltip(text, TooltipPosition.Below, offsetHorizontal: 0f, offsetVertical: this.TopbarHeight);
	}

	private enum UIMode { Normal, SpawnEnemy }

	//
	// RPCs
	//

	[RPC]
	void InstantiateAsteroidRPC(Vector3 pos, Quaternion rot, NetworkViewID nvid)
	{
		// Each peer creates its own instance, then takes the shared view ID sent with the RPC.
		Asteroid ast = (Asteroid) Instantiate(this.AsteroidPrefab, pos, rot);
		ast.networkView.viewID = nvid;
	}
}
