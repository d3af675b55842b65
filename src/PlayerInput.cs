/*
 * Turns mouse, keyboard and joystick input into ship steering, turret targeting, selection of
 * parts or people, and GL overlays for one ship. Input is handled only on the network peer that
 * owns the ship. UpdatePlayerInput routes each call by Mode, and DrawInputOverlays draws the
 * matching overlays. Movement mode places a MoveTo marker, and UpdateShipMovement steers toward it
 * through the ThrusterController. Per-direction thruster accelerations are probed once and cached
 * until ResetCachedAccelerations. People and Combat share one drag state, and Awake0 must run
 * before any update because it sets _tc.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkView))]
[RequireComponent(typeof(ThrusterController))]
[AddComponentMenu("Ship/Player Input")]
public class PlayerInput : ShipPartComponent
{
	/// <summary>
	/// Picks the input handler in UpdatePlayerInput and the overlays in DrawInputOverlays; None
	/// matches no case in either switch.
	/// </summary>
	public PlayerInputMode Mode = PlayerInputMode.None;

	[System.NonSerialized]
	public Transform MoveTo;

	public Transform MoveToPrefab;

	public Material CombatSelectionRectOutline;
	public Material CombatSelectionRectFill;
	public Material CombatCursorCrosshair;

	public Material PeopleSelectionRectOutline;
	public Material PeopleSelectionRectFill;
	public Material PeopleCursorCrosshair;

	/// <summary>
	/// Skips null entries and people whose Ship is no longer this one, so the raw set can hold
	/// stale entries without callers seeing them.
	/// </summary>
	public IEnumerable<Person> SelectedPeople
	{
		get
		{
			foreach (Person p in _selectedPeople)
				if (p != null && p.Ship == Ship)
					yield return p;
		}
	}

	public IEnumerable<ShipPart> SelectedParts
	{
		get
		{
			foreach (ShipPart part in _selectedParts)
				if (part != null && part.Ship == Ship)
					yield return part;
		}
	}

	/// <summary>
	/// Raw selection sets; read them through SelectedPeople and SelectedParts to get the same
	/// filtering.
	/// </summary>
	private readonly HashSet<Person> _selectedPeople = new HashSet<Person>();
	private readonly HashSet<ShipPart> _selectedParts = new HashSet<ShipPart>();

	private ThrusterController _tc;
	private Transform _moveToParent;
	/// <summary>
	/// Ship-local point where the current drag began; null when no drag is in progress, which
	/// blocks rect updates.
	/// </summary>
	private Vector2? _selectionStartPoint;
	/// <summary>
	/// Ship-local drag rectangle, rebuilt every frame while dragging; DrawSelectionRect draws it
	/// only when it is non-null.
	/// </summary>
	private Rect? _selectionRect;
	/// <summary>
	/// Maximum acceleration for each axis direction, filled by GetAccelerations on first use; null
	/// means not yet probed.
	/// </summary>
	private float? _cachedPositiveXAccel;
	private float? _cachedNegativeXAccel;
	private float? _cachedPositiveYAccel;
	private float? _cachedNegativeYAccel;
	private float? _cachedPositiveZAccel;
	private float? _cachedNegativeZAccel;

	public float VelocityFactor = 1.0f;
	public float AngularVelocityFactor = 1.0f;
	public float TargetLineFadeout = 1.0f;
	/// <summary>
	/// MinValue plus any fade time stays far below Time.time, so no target lines are drawn before
	/// the first target is chosen.
	/// </summary>
	private float _targetLineFadoutStart = float.MinValue;

	/// <summary>
	/// Must run before any update, since movement and acceleration probing all go through _tc.
	/// </summary>
	public void Awake0()
	{
		_tc = GetComponent<ThrusterController>();
	}
	/// <summary>
	/// Only the first enabled PlayerInput claims the ship; later ones leave the existing claim
	/// alone.
	/// </summary>
	public void OnEnable2()
	{
		//If no one has become the player for this ship yet, we become it.
		if (Ship.PlayerInput == null)
			Ship.PlayerInput = this;
	}
	/// <summary>
	/// Clears the ship's claim only when this instance holds it, so another holder is not unset.
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();
		if (MoveTo && MoveTo.gameObject)
			Destroy(MoveTo.gameObject);
		if (_moveToParent && _moveToParent.gameObject)
			Destroy(_moveToParent.gameObject);

		//If we are the player for_ship, we relinquish control.
		if (Ship.PlayerInput == this)
			Ship.PlayerInput = null;
	}

	/// <summary>
	/// Combat and People modes also call UpdateShipMovement, so the ship keeps steering toward
	/// MoveTo while the player selects things.
	/// </summary>
	public void UpdatePlayerInput()
	{
		if (!networkView.isMine)
			return;

		switch (Mode)
		{
			case PlayerInputMode.Movement:
				UpdateMovementInput();
				break;
			case PlayerInputMode.DirectControl:
				UpdateDirectControlInput();
				break;
			case PlayerInputMode.Combat:
				UpdateCombatInput();
				UpdateShipMovement();
				break;
			case PlayerInputMode.People:
				UpdatePeopleInput();
				UpdateShipMovement();
				break;
		}

		//A bit of a hack to be able to remember selected things when switching btween People and Combat mode.
		if (Mode != PlayerInputMode.People && Mode != PlayerInputMode.Combat)
		{
			_selectionStartPoint = null;
			_selectionRect = null;
		}
	}

	/// <summary>
	/// Makes GetAccelerations probe the thruster controller again for each direction the next time
	/// it is used.
	/// </summary>
	public void ResetCachedAccelerations()
	{
		_cachedPositiveXAccel = null;
		_cachedNegativeXAccel = null;
		_cachedPositiveYAccel = null;
		_cachedNegativeYAccel = null;
		_cachedPositiveZAccel = null;
		_cachedNegativeZAccel = null;
	}

	public void DrawInputOverlays()
	{
		switch (Mode)
		{
			case PlayerInputMode.Movement:
				DrawFadingTargetLines();
				break;
			case PlayerInputMode.DirectControl:
				DrawFadingTargetLines();
				break;
			case PlayerInputMode.People:
				DrawSelectionRect(PeopleSelectionRectFill, PeopleSelectionRectOutline);
				DrawSelectedPeopleOverlays();
				DrawCursorCrosshair(PeopleCursorCrosshair);
				break;
			case PlayerInputMode.Combat:
				DrawSelectionRect(CombatSelectionRectFill, CombatSelectionRectOutline);
				DrawSelectedPartOverlays();
				DrawCursorCrosshair(CombatCursorCrosshair);
				break;
		}
	}

	/// <summary>
	/// Applies the same filter as SelectedPeople, so a person who left the ship reads as
	/// unselected.
	/// </summary>
	public bool IsPersonSelected(Person p)
	{
		return (p != null && p.Ship == Ship && _selectedPeople.Contains(p));
	}

	private void UpdateMovementInput()
	{
		// The parent sits at the ship's position but at the prefab's z depth. The marker sits at
		// the parent's origin, so moving or rotating the parent moves the marker.
		if (_moveToParent == null)
		{
			Vector3 pos = transform.position;
			pos.z = MoveToPrefab.position.z;

			_moveToParent = new GameObject("Move To Parent").transform;
			_moveToParent.position = pos;
			_moveToParent.rotation = transform.rotation;
		}
		if (MoveTo == null)
		{
			MoveTo = (Transform)Instantiate(MoveToPrefab);
			MoveTo.parent = _moveToParent;
			MoveTo.localPosition = Vector3.zero;
			MoveTo.localRotation = Quaternion.identity;
			foreach (ShipPart p in Ship.Parts)
				p.AddMoveShadow();
		}

		// When the part cannot operate, the marker is hidden and no movement input is read.
		var canOperate = Part.CanOperate;
		MoveTo.gameObject.SetActiveRecursively(canOperate);
		if (!canOperate)
			return;

		ClickToMove(Util.LeftClick, Util.LeftClickDown);
		ClickToTargetAll(Util.RightClickDown);
		UpdateShipMovement();
	}
	private void UpdateDirectControlInput()
	{
		// MoveTo exists only once Movement mode has run since this component was enabled.
		if (MoveTo != null)
			MoveTo.gameObject.SetActiveRecursively(false);

		if (Part.CanOperate)
		{
			float translateX1 = Input.GetAxisRaw("Joystick 1 X");
			float translateY1 = Input.GetAxisRaw("Joystick 1 Y");
			float translateX2 = Input.GetAxisRaw("Joystick 2 X");
			float translateY2 = Input.GetAxisRaw("Joystick 2 Y");

			// X and Y average the two sticks; Z is half of Y2 minus Y1. For example, Y1 = -1 and
			// Y2 = 1 give y = 0 and z = 1.
			var translate = new Vector3((translateX1 + translateX2) / 2, (translateY1 + translateY2) / 2, (translateY2 * +1 + translateY1 * -1) / 2);
			var rotate = new Vector3(Input.GetAxisRaw("Ship Horizontal"), Input.GetAxisRaw("Ship Vertical"), Input.GetAxisRaw("Ship Torque"));

			var signs = translate + rotate;
			var accs = GetAccelerations(signs);
			// The summed input gives direction and scale, and the cached maximum gives magnitude.
			// A signs.x of 0.5 with accs.x of ±4 requests 2.
			var desiredAccs = new Vector3(signs.x * Mathf.Abs(accs.x), signs.y * Mathf.Abs(accs.y), signs.z * Mathf.Abs(accs.z));

			_tc.SetDesiredSRA(desiredAccs);
		}

		if (_moveToParent != null)
		{
			//Update the _moveToParent to stay with the ship
			Vector3 shipTrans = transform.position;
			shipTrans.z = _moveToParent.position.z;
			_moveToParent.position = shipTrans;
			_moveToParent.rotation = transform.rotation;
		}

		ClickToTargetAll(Util.RightClickDown);
	}
	private void UpdateCombatInput()
	{
		ClickToSelectParts(Util.LeftClick, Util.LeftClickDown);
		ClickToTargetSelected(Util.RightClickDown);
	}
	private void UpdatePeopleInput()
	{
		ClickToSelectPeople(Util.LeftClick, Util.LeftClickDown);
		ClickToGiveOrder(Util.RightClickDown);
		// Holding U drops from the selection anyone who already has an order.
		if (Input.GetKey(KeyCode.U))
		{
			_selectedPeople.RemoveWhere(p => { return p.CurrentOrder != null; });
		}
	}

	/// <summary>
	/// A press moves the parent to the cursor. While the button is held, the cursor sets the
	/// heading instead: the angle from the parent to the cursor minus 90°, so the parent's up axis
	/// points at the cursor.
	/// </summary>
	private void ClickToMove(bool click, bool clickDown)
	{
		if (click && !GameUI.Current.IsMouseOver)
		{
			Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			p.z = MoveTo.position.z;

			if (clickDown)
			{
				_moveToParent.position = p;
			}
			else
			{
				var delta = (Vector2)(p - _moveToParent.position);

				// Drags within one unit leave the heading alone. A delta of (0, 2) gives atan2 =
				// 90°, so z = 0.
				if (delta.sqrMagnitude > 1.0f)
				{
					float angle = Mathf.Atan2(delta.y, delta.x);
					var euler = new Vector3(0, 0, (angle * Mathf.Rad2Deg) - 90);

					_moveToParent.eulerAngles = euler;
				}
			}
		}
	}
	private void UpdateShipMovement()
	{
		// Works in the ship-local frame. The desired velocity is the offset to the marker minus
		// the distance needed to stop, scaled by the factors.
		if (MoveTo == null)
			return;

		//Global offset.
		var gOffset = (Vector2)(MoveTo.position - transform.position);

		//Global angle to rotate.
		float gRotAngle = Mathf.DeltaAngle(transform.eulerAngles.z, MoveTo.eulerAngles.z) * Mathf.Deg2Rad;

		//Local offset.
		float theta = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad;
		float cosTheta = Mathf.Cos(theta);
		float sinTheta = Mathf.Sin(theta);
		// Rotating by minus the ship angle turns world offsets into ship-local ones; velocity uses
		// the same rotation below.
		var lOffset = new Vector2((gOffset.x * cosTheta) - (gOffset.y * sinTheta), (gOffset.x * sinTheta) + (gOffset.y * cosTheta));

		//Global velocity.
		var gVelocity = new Vector3(Ship.rigidbody.velocity.x, Ship.rigidbody.velocity.y, Ship.rigidbody.angularVelocity.z);
		var lVelocity = new Vector3((gVelocity.x * cosTheta) - (gVelocity.y * sinTheta), (gVelocity.x * sinTheta) + (gVelocity.y * cosTheta), gVelocity.z);

		//Max accelerations of thrusters.
		var maxAccel = GetAccelerations(-lVelocity);
		// The stopping distance is -v²/(2a), with a taken opposite to the current velocity, and is
		// 0 when a is 0 to avoid dividing by zero. With v = 4, a = -2 and an offset of 10, the
		// stop distance is 4 and the desired velocity is 6 × VelocityFactor.
		var stopDists = new Vector2(maxAccel.x != 0 ? -(lVelocity.x * lVelocity.x) / (2 * maxAccel.x) : 0, maxAccel.y != 0 ? -(lVelocity.y * lVelocity.y) / (2 * maxAccel.y) : 0);
		// DeltaAngle keeps the turn within ±180°, so the ship takes the shortest way round.
		float stopRotDist = gRotAngle - (maxAccel.z != 0 ? -(lVelocity.z * lVelocity.z) / (2 * maxAccel.z) : 0);

		var	moveVelocity = new Vector3((lOffset.x - stopDists.x) * VelocityFactor, (lOffset.y - stopDists.y) * VelocityFactor, stopRotDist * AngularVelocityFactor);

		//Actually start moving the ship.
		_tc.SetDesiredSRV(moveVelocity);
	}
	
	/// <summary>
	/// A drag starts only if the press lands outside the UI and the part can operate. The rect is
	/// rebuilt from the start point and the cursor, and the selection is replaced rather than added
	/// to. On release, the drag state is cleared but the selection is kept.
	/// </summary>
	private void ClickToSelectParts(bool click, bool clickDown)
	{
		if (click && Part.CanOperate)
		{
			Vector2 globalPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector2 selPoint = Ship.transform.InverseTransformPoint(globalPos);

			if (clickDown && !GameUI.Current.IsMouseOver)
				_selectionStartPoint = selPoint;
			if (_selectionStartPoint != null)
			{
				float startX = Mathf.Min(selPoint.x, _selectionStartPoint.Value.x);
				float endX = Mathf.Max(selPoint.x, _selectionStartPoint.Value.x);
				float startY = Mathf.Min(selPoint.y, _selectionStartPoint.Value.y);
				float endY = Mathf.Max(selPoint.y, _selectionStartPoint.Value.y);
				_selectionRect = Rect.MinMaxRect(startX, startY, endX, endY);

				_selectedParts.Clear();
				foreach (var p in Ship.Parts)
				{
					if (p.IsSelectable && p.CanOperate && _selectionRect.Value.Intersects(p.Rect))
						_selectedParts.Add(p);
				}
			}
		}
		else
		{
			//Reset all internal state for the next time the mouse is dragged.
			_selectionStartPoint = null;
			_selectionRect = null;
		}
	}
	/// <summary>
	/// Works like ClickToSelectParts but skips the CanOperate checks; while U is held, people who
	/// already have an order are left out.
	/// </summary>
	private void ClickToSelectPeople(bool click, bool clickDown)
	{
		if (click)
		{
			Vector2 globalPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector2 selPoint = Ship.transform.InverseTransformPoint(globalPos);

			if (clickDown && !GameUI.Current.IsMouseOver)
				_selectionStartPoint = selPoint;
			if (_selectionStartPoint != null)
			{
				float startX = Mathf.Min(selPoint.x, _selectionStartPoint.Value.x);
				float endX = Mathf.Max(selPoint.x, _selectionStartPoint.Value.x);
				float startY = Mathf.Min(selPoint.y, _selectionStartPoint.Value.y);
				float endY = Mathf.Max(selPoint.y, _selectionStartPoint.Value.y);
				_selectionRect = Rect.MinMaxRect(startX, startY, endX, endY);

				_selectedPeople.Clear();
				foreach (var p in Ship.People)
				{
					if (!Input.GetKey(KeyCode.U) || p.CurrentOrder == null)
					{
						if (_selectionRect.Value.Intersects(p.Rect))
							_selectedPeople.Add(p);
					}
				}
			}
		}
		else
		{
			//Reset all internal state for the next time the mouse is dragged.
			_selectionStartPoint = null;
			_selectionRect = null;
		}
	}
	/// <summary>
	/// Takes the first qualifying hit in RaycastAll's array: either a Target, or a part of a
	/// local-enemy ship. Every operable turret on this ship gets that target, and the fade timer
	/// for target lines restarts.
	/// </summary>
	private void ClickToTargetAll(bool clickDown)
	{
		if (clickDown && !GameUI.Current.IsMouseOver)
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			var hits = Physics.RaycastAll(ray);
			foreach (var hit in hits)
			{
				var t = hit.collider.GetComponentInChildren<Target>();
				if (t != null)
				{
					var turrets = Ship.Parts.GetComponentsInChildren<TurretBase>();
					foreach (var turret in turrets)
					{
						var target = t.GetTargetInfo();
						if (turret.Part.CanOperate)
							turret.ManualTarget = target;
					}

					_targetLineFadoutStart = Time.time;
					break;
				}
				else
				{
					var pc = hit.collider.GetComponent<CombinedPartCollider>();
					if (pc != null && pc.Ship.IsLocalEnemy)
					{
						// Maps the world hit point to a grid cell on the enemy ship to find the
						// part that was clicked.
						ColRow colRow = pc.Ship.ColRowAtWorldPoint(hit.point);
						ShipPart part = pc.Ship.Parts.GetPartAt(colRow);

						var turrets = Ship.Parts.GetComponentsInChildren<TurretBase>();
						foreach (var turret in turrets)
						{
							var target = part.GetTargetInfo();
							if (turret.Part.CanOperate)
								turret.ManualTarget = target;
						}

						_targetLineFadoutStart = Time.time;
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// Aims only the turrets under the selected parts, and requires this part to be operable.
	/// Unlike ClickToTargetAll, it does not check each turret's part or restart the line fade.
	/// </summary>
	private void ClickToTargetSelected(bool clickDown)
	{
		if (clickDown && Part.CanOperate && !GameUI.Current.IsMouseOver)
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			var hits = Physics.RaycastAll(ray);
			foreach (var hit in hits)
			{
				var t = hit.collider.GetComponentInChildren<Target>();
				if (t != null)
				{
					foreach (var p in SelectedParts)
					{
						var turrets = p.GetComponentsInChildren<TurretBase>();
						foreach (var turret in turrets)
							turret.ManualTarget = t.GetTargetInfo();
					}

					break;
				}
				else
				{
					var pc = hit.collider.GetComponent<CombinedPartCollider>();
					if (pc != null && pc.Ship.IsLocalEnemy)
					{
						ColRow colRow = pc.Ship.ColRowAtWorldPoint(hit.point);
						ShipPart part = pc.Ship.Parts.GetPartAt(colRow);

						foreach (var p in SelectedParts)
						{
							var turrets = p.GetComponentsInChildren<TurretBase>();
							foreach (var turret in turrets)
								turret.ManualTarget = part.GetTargetInfo();
						}

						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// Turns the grid cell under the cursor into that part's context order. The order goes to each
	/// selected person for whom it is valid, or to the first one only while Control is held.
	/// </summary>
	private void ClickToGiveOrder(bool clickDown)
	{
		if (clickDown && !GameUI.Current.IsMouseOver)
		{
			ColRow colRow = Ship.ColRowAtScreenPoint(Input.mousePosition);
			var part = Ship.Parts.GetPartAt(colRow);
			if (part != null)
			{
				Order order = part.GetContextOrder();
				if (order != null)
				{
					//Used to deselect people after they are given the order when DeselectUponIssuing is true.
					var deselectedPeople = new List<Person>();
					foreach (Person p in SelectedPeople)
					{
						if (order.IsValid(p))
						{
							p.CurrentOrder = order;
							if (order.DeselectUponIssuing)
								deselectedPeople.Add(p);

							//If control is held, give the order to only one selected person.
							if (Util.ControlKey)
								break;
						}
					}
					//Remove people who have the order given to them.
					foreach (var p in deselectedPeople)
						_selectedPeople.Remove(p);
				}
			}
		}
	}

	/// <summary>
	/// Each axis probes once per direction by requesting ±1000 through SetDesiredSRA and caches
	/// that axis of the result. Both callers make their own SetDesired call after probing.
	/// Mathf.Sign returns 1 for zero, so a zero component reads the positive-direction value.
	/// </summary>
	private Vector3 GetAccelerations(Vector3 signs)
	{
		float xSign = Mathf.Sign(signs.x);
		float ySign = Mathf.Sign(signs.y);
		float zSign = Mathf.Sign(signs.z);

		float accX;
		if (xSign < 0)
		{
			if (_cachedNegativeXAccel == null)
				_cachedNegativeXAccel = _tc.SetDesiredSRA(new Vector3(-1000, 0, 0)).x;
			accX = _cachedNegativeXAccel.Value;
		}
		else if (xSign > 0)
		{
			if (_cachedPositiveXAccel == null)
				_cachedPositiveXAccel = _tc.SetDesiredSRA(new Vector3(+1000, 0, 0)).x;
			accX = _cachedPositiveXAccel.Value;
		}
		else
			accX = 0;

		float accY;
		if (ySign < 0)
		{
			if (_cachedNegativeYAccel == null)
				_cachedNegativeYAccel = _tc.SetDesiredSRA(new Vector3(0, -1000, 0)).y;
			accY = _cachedNegativeYAccel.Value;
		}
		else if (ySign > 0)
		{
			if (_cachedPositiveYAccel == null)
				_cachedPositiveYAccel = _tc.SetDesiredSRA(new Vector3(0, +1000, 0)).y;
			accY = _cachedPositiveYAccel.Value;
		}
		else
			accY = 0;

		float accZ;
		if (zSign < 0)
		{
			if (_cachedNegativeZAccel == null)
				_cachedNegativeZAccel = _tc.SetDesiredSRA(new Vector3(0, 0, -1000)).z;
			accZ = _cachedNegativeZAccel.Value;
		}
		else if (zSign > 0)
		{
			if (_cachedPositiveZAccel == null)
				_cachedPositiveZAccel = _tc.SetDesiredSRA(new Vector3(0, 0, +1000)).z;
			accZ = _cachedPositiveZAccel.Value;
		}
		else
			accZ = 0;

		return new Vector3(accX, accY, accZ);
	}

	/// <summary>
	/// The modelview is the camera view times the ship's local-to-world matrix, so the ship-local
	/// rect is drawn attached to the ship. It draws a filled quad, then four outline segments.
	/// </summary>
	private void DrawSelectionRect(Material fill, Material outline)
	{
		if (_selectionRect != null)
		{
			var r = _selectionRect.Value;
			GL.PushMatrix();
			GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
			GL.modelview = Camera.current.worldToCameraMatrix * Ship.transform.localToWorldMatrix;

			fill.SetPass(0);
			GL.Begin(GL.QUADS);
			GL.TexCoord2(0.0f, 0.0f);
			GL.Vertex3(r.xMin, r.yMin, 0.0f);

			GL.TexCoord2(0.0f, 1.0f);
			GL.Vertex3(r.xMin, r.yMax, 0.0f);

			GL.TexCoord2(1.0f, 1.0f);
			GL.Vertex3(r.xMax, r.yMax, 0.0f);

			GL.TexCoord2(1.0f, 0.0f);
			GL.Vertex3(r.xMax, r.yMin, 0.0f);
			GL.End();

			outline.SetPass(0);
			GL.Begin(GL.LINES);
			GL.Vertex3(r.xMin, r.yMin, 0.0f);
			GL.Vertex3(r.xMin, r.yMax, 0.0f);

			GL.Vertex3(r.xMin, r.yMax, 0.0f);
			GL.Vertex3(r.xMax, r.yMax, 0.0f);

			GL.Vertex3(r.xMax, r.yMax, 0.0f);
			GL.Vertex3(r.xMax, r.yMin, 0.0f);

			GL.Vertex3(r.xMax, r.yMin, 0.0f);
			GL.Vertex3(r.xMin, r.yMin, 0.0f);
			GL.End();
			GL.PopMatrix();
		}
	}
	/// <summary>
	/// Alpha falls linearly from 1 to 0 over TargetLineFadeout seconds; with a fade of 1, alpha is
	/// 0.75 after 0.25 s.
	/// </summary>
	private void DrawFadingTargetLines()
	{
		if (Time.time < _targetLineFadoutStart + TargetLineFadeout)
		{
			float prog = (Time.time - _targetLineFadoutStart) / TargetLineFadeout;
			float alpha = Mathf.Lerp(1.0f, 0.0f, prog);

			var turrets = Ship.Parts.GetComponentsInChildren<TurretBase>();
			foreach (var turret in turrets)
				if (turret.Part.CanOperate)
					turret.DrawTargetLine(alpha);
		}
	}
	private void DrawSelectedPeopleOverlays()
	{
		foreach (Person p in SelectedPeople)
			p.DrawSelectionOverlay();
	}
	private void DrawSelectedPartOverlays()
	{
		foreach (ShipPart p in SelectedParts)
			p.DrawSelectionOverlay();
	}
	/// <summary>
	/// Draws two lines through the cursor, each spanning ±10000 units in ship-local space, so the
	/// crosshair follows the ship's axes rather than the screen's.
	/// </summary>
	private void DrawCursorCrosshair(Material crosshairMaterial)
	{
		Vector2 globalPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector2 selPoint = Ship.transform.InverseTransformPoint(globalPos);

		GL.PushMatrix();
		GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
		GL.modelview = Camera.current.worldToCameraMatrix * Ship.transform.localToWorldMatrix;

		crosshairMaterial.SetPass(0);
		GL.Begin(GL.LINES);
		GL.Vertex3(selPoint.x, -10000.0f, 0.0f);
		GL.Vertex3(selPoint.x, +10000.0f, 0.0f);

		GL.Vertex3(-10000.0f, selPoint.y, 0.0f);
		GL.Vertex3(+10000.0f, selPoint.y, 0.0f);
		GL.End();
		GL.PopMatrix();
	}
}
