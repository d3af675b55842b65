using UnityEngine;

/// <summary>
/// Manages the camera position and panning, zooming in, and zooming out.
/// </summary>
[AddComponentMenu("Camera/Camera Controller")]
[RequireComponent(typeof(Camera))]
public class CameraController : OrderedBehavior
{

	/// <summary>
	/// The background camera, used to control the main background.  Kept in sync with the main camera.
	/// </summary>
	public Camera BackgroundCamera;

	/// <summary>
	/// The minimun zoom factor allowed.
	/// </summary>
	public float MinZoom = 2.0f;

	/// <summary>
	/// The maximum zoom factor allowed.
	/// </summary>
	public float MaxZoom = 200.0f;

	/// <summary>
	/// The percentage that the grid should increase/decrease its resolution
	/// at any time (raised once factor).
	/// </summary>
	public float ZoomIncrementFactor = 1.1f;

	/// <summary>
	/// The zoom speed - how quickly the zoom moves between zoom levels.
	/// Actual zoom speed increases with level of zoom.
	/// </summary>
	public float ZoomSpeed = 10.0f;

	/// <summary>
	/// The pan speed, how quickly the camera pans around using the arrow keys.
	/// </summary>
	public float PanSpeed = 1.0f;

	/// <summary>
	/// When true, the camera eases toward the player's ship each frame instead of taking pan input;
	/// panning keys or a middle click clear it.
	/// </summary>
	public bool FollowActive = false;

	/// <summary>
	/// Fraction of the remaining distance to the target covered per second; at 1.0 and 60 fps the
	/// camera closes about 1/60 of the gap each frame, so the approach slows as it nears.
	/// </summary>
	public float FollowFactor = 1.0f;

	/// <summary>
	/// Private variable, to what zoom level the camera is currently moving towards.
	/// </summary>
	private float _targetZoom;

	/// <summary>
	/// World point under the cursor on the previous middle-drag frame; null means no drag is in
	/// progress, so the first drag frame only records a point.
	/// </summary>
	private Vector3? _lastMouseWorldLoc = null;

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Start0()
	{
		// Seeding the target from the current size means the camera does not zoom on the first
		// frame.
		_targetZoom = camera.orthographicSize;
	}

	/// <summary>
	/// Update camera.
	/// </summary>
	public void LateUpdate0()
	{
		// Toggle follow mode
		if (UnityEngine.Input.GetButtonDown("Follow Mode"))
		{
			FollowActive = true;
		}
		else if (Util.MiddleClick || UnityEngine.Input.GetAxisRaw("Camera Horizontal") != 0 || UnityEngine.Input.GetAxisRaw("Camera Vertical") != 0)
		{
			// Any manual pan input cancels follow, so the user never fights the follow motion.
			FollowActive = false;
		}

		ShipManager ship;

		// Find player ship (if in game, last player ship seen; if in builder, ship in builder)
		if (GameLogic.Current != null)
		{
			ship = GameLogic.Current.PlayerShip;
		}
		else if (BuilderUI.Current != null)
		{
			ship = BuilderUI.Current.Ship;
		}
		else
		{
			ship = null;
		}

		// Follow also needs the ship to still exist; otherwise the else branch clears FollowActive
		// so it does not resume on its own.
		if (FollowActive && ship != null && ship.Exists)
		{
			// Automatic camera follow mode -- zoom
			// Use keyboard buttons rather than mouse scroll wheel as the wheel is used to output to the user
			_targetZoom *= Mathf.Pow(ZoomIncrementFactor, UnityEngine.Input.GetAxisRaw("Camera Zoom"));

			// Clamp after every multiply, so repeated presses at a limit cannot push the target
			// past MinZoom or MaxZoom.
			_targetZoom = Mathf.Min(MaxZoom, Mathf.Max(MinZoom, _targetZoom));

			// The step is proportional to the remaining gap, so the zoom eases out: at ZoomSpeed
			// 10 and 0.016 s, a gap of 50 moves 8 units this frame.
			camera.orthographicSize = Mathf.MoveTowards(
				camera.orthographicSize,
				_targetZoom,
				ZoomSpeed * Time.deltaTime * Mathf.Abs(camera.orthographicSize - _targetZoom)
				);

			Vector3 target;

			// If the ship has a bridge, focus on that; if not, use the center of mass.
			// Fall back on current transform center if no rigidbody
			if (ship.Bridge != null)
			{
				target = ship.Bridge.transform.position;
			}
			else if (ship.rigidbody != null)
			{
				target = ship.rigidbody.worldCenterOfMass;
			}
			else
			{
				// With no bridge and no rigidbody the target is the camera itself, so the camera
				// holds still.
				target = transform.position;
			}

			// Scaling by deltaTime keeps the approach rate roughly independent of frame rate;
			// FollowFactor times deltaTime above 1 would overshoot.
			Vector3 newCameraPosition = transform.position + (target - transform.position) * FollowFactor * Time.deltaTime;
			// Keep the camera's own depth so the orthographic view does not move along z.
			newCameraPosition.z = transform.position.z;
			transform.position = newCameraPosition;
		}
		else
		{
			FollowActive = false;

			// The world point under the mouse is sampled before the zoom and again after it, so
			// the zoom can be anchored at the cursor.
			Vector3 mouseWorldPrev = camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);

			// Use keyboard buttons rather than mouse scroll wheel as the wheel is used to output to the user
			_targetZoom *= Mathf.Pow(ZoomIncrementFactor, UnityEngine.Input.GetAxisRaw("Camera Zoom"));

			_targetZoom = Mathf.Min(MaxZoom, Mathf.Max(MinZoom, _targetZoom));

			camera.orthographicSize = Mathf.MoveTowards(
				camera.orthographicSize,
				_targetZoom,
				ZoomSpeed * Time.deltaTime * Mathf.Abs(camera.orthographicSize - _targetZoom)
				);

			Vector3 mouseWorldNew = camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);

			// Shifting by the difference keeps the same world point under the cursor after the
			// size change.
			transform.position += mouseWorldPrev - mouseWorldNew;

			Vector3 newCameraPosition = transform.position;

			// Pan speed scales with the zoom target, so keys cross about the same share of the
			// screen at any zoom level.
			newCameraPosition.x += UnityEngine.Input.GetAxisRaw("Camera Horizontal") * PanSpeed * Time.deltaTime * _targetZoom * .1f;
			newCameraPosition.y += UnityEngine.Input.GetAxisRaw("Camera Vertical") * PanSpeed * Time.deltaTime * _targetZoom * .1f;

			transform.position = newCameraPosition;

			if (Util.MiddleClick)
			{
				var newWorldLoc = camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);

				if (_lastMouseWorldLoc.HasValue)
				{
					var diff = newWorldLoc - _lastMouseWorldLoc.Value;

					transform.position -= diff;
				}

				// Resampled after the move so the next frame's difference measures only new mouse
				// movement.
				_lastMouseWorldLoc = camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
			}
			else
			{
				_lastMouseWorldLoc = null;
			}
		}

		// Only the size is copied; position is not synced here.
		BackgroundCamera.orthographicSize = camera.orthographicSize;
	}

	public void OnPostRender()
	{
		if (GameLogic.Current != null && GameLogic.Current.PlayerShip != null && GameLogic.Current.PlayerShip.PlayerInput != null)
		{
			// The in-game ship takes priority; the builder ship is used only when no game ship has
			// input.
			GameLogic.Current.PlayerShip.PlayerInput.DrawInputOverlays();
		}
		else if (BuilderUI.Current != null && BuilderUI.Current.Ship != null && BuilderUI.Current.Ship.PlayerInput != null)
		{
			BuilderUI.Current.Ship.PlayerInput.DrawInputOverlays();
		}
	}
}
