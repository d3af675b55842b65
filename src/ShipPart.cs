/*
 * Models one placeable block of a ship grid: its footprint and rotation, health and structure,
 * crew, ammo links and damage tinting. Grid position comes from Column, Row and Rotation, and the
 * cell sets used by people, placement and contiguity checks all derive from that footprint.
 * Collisions, damage and repairs change HitPoints and StructurePoints. Crew changes and hit-point
 * changes call OnCanOperate or OnCannotOperate only when CanOperate flips, and those two register
 * or unregister the part with Ship.Parts and refresh its material. Awake0 must run before damage,
 * material or targeting calls, since it captures the maximums, materials and TargetInfo they read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Pathfinding;
using UnityEngine;

[AddComponentMenu("Ship/Ship Part")]
public class ShipPart : ShipComponent {
    /// <summary>
    /// Footprint in grid cells before rotation; GetSRWidth and GetSRHeight swap the two for odd
    /// rotations.
    /// </summary>
    public int Width = 1;
    public int Height = 1;
    public float AmmoDesireFactor = 1f;
    public float PersonTravelSpeed = 1f;
    public float PersonCongestedSpeed = 0.25f;
    public float PersonDestroyedSpeed = 0.2f;
    public bool RequireAdjacency = true;
    /// <summary>
    /// Starting values double as maximums, since Awake0 copies them into _maxHP and _maxStructure.
    /// </summary>
    public int HitPoints = 1000;
    public int StructurePoints = 1000;
    public float PenetrationResistance = 1f;
    public int ImpactDamageAbsorption = 10;
    public int ImpactStructureAbsorption = 5;
    public float RepairRate = 0.5f;

    public int Column;
    public int Row;
    /// <summary>
    /// Quarter turns counter-clockwise, kept in 0..3 by BoundRotation; UpdateTransform turns it
    /// into Rotation * 90 degrees.
    /// </summary>
    public int Rotation;
    public int Cost;
    public int MinCrew;
    public int MaxAmmo;
    public bool IsAmmoSupplier;
    public bool IsRepairSupplier;
    public PartLimitType LimitByType;
    /// <summary>
    /// Blocked margins, in cells, on each side of the part in its unrotated frame; Prohibited
    /// remaps them to the current rotation.
    /// </summary>
    public int ProhibitLeft;
    public int ProhibitRight;
    public int ProhibitTop;
    public int ProhibitBottom;
    public int PeopleToSpawn;
    public GameObject[] AmmoIndicators;
    public BuilderShadow BuilderShadow;
    public Transform MoveShadow;
    [System.NonSerialized]
    public ShipPart OriginalPrefab;
    [System.NonSerialized]
    public bool IsInvalid;
    public bool IsSelectable;
    public Material SelectionBox;
    public Material StructureMaterial;
    public Texture BuilderIcon;
    public string Description;
    private int _maxHP;
    private int _maxStructure;
    private Material _normalMaterial;
    private Material _originalMaterial;
    private Material _curMaterial;
    private Color _originalMaterialColor;
    private Transform _moveShadow;
    private ShipPart.TargetInfo _targetInfo;
    /// <summary>
    /// People actually manning the part; its count against MinCrew drives CanOperate.
    /// </summary>
    private readonly List<Person> _currentCrew = new List<Person>();
    private readonly List<Person> _intendedCrew = new List<Person>();
    private readonly List<Person> _peopleWithPaths = new List<Person>();
    /// <summary>
    /// Both sides of the supplier link, kept in step only by the CurrentAmmoSupplier setter.
    /// </summary>
    private ShipPart p_currentAmmoSupplier = null;
    private readonly List<ShipPart> _currentAmmoUsers = new List<ShipPart>();
    private int p_curAmmo = 0;

    public bool CanOperate {
        // For example, with MinCrew 2 and one crew member, the part cannot operate even at full
        // HP.
        get { return HitPoints > 0 && CurrentCrew.Count >= MinCrew; }
    }

    public int CurAmmo {
        get { return p_curAmmo; }
        set {
            // The change test uses the unclamped value, so with MaxAmmo 10 and CurAmmo 10, setting
            // 15 still runs, clamps to 10 and refreshes the indicators.
            if (value != p_curAmmo) {
                p_curAmmo = Mathf.Clamp(value, 0, MaxAmmo);
                UpdateAmmoIndicators();
            }
        }
    }

    public float CurAmmoDesire {
        // For example, MaxAmmo 10, CurAmmo 5 and factor 1 give 0.5; a full part gives 0, which is
        // raised to 0.01 so desire never reaches zero.
        get { return Mathf.Max((1f - CurAmmo / (float)MaxAmmo) * AmmoDesireFactor, 0.01f); }
    }

    public int Area {
        get { return Width * Height; }
    }

    public float Mass {
        get { return (float)Area; }
    }

    public IntRect IntRect {
        // Uses the rotated size, so a 1x3 part with Rotation 1 covers 3x1 cells.
        get { return new IntRect(Column, Row, GetSRWidth(), GetSRHeight()); }
    }

    public Rect Rect {
        get { return new Rect(Column, Row, GetSRWidth(), GetSRHeight()); }
    }

    public IEnumerable<Person> CurrentPeople {
        // Lazy: yields everyone standing on any cell of the footprint each time it is enumerated,
        // and nothing when Ship.People is null.
        get {
            if (Ship.People != null) {
                foreach (var cr in ColRowGrid())
                foreach (var p in Ship.People.GetPeopleAt(cr))
                    yield return p;
            }
        }
    }

    public ReadOnlyCollection<Person> CurrentCrew {
        get { return _currentCrew.AsReadOnly(); }
    }

    public ReadOnlyCollection<Person> IntendedCrew {
        get { return _intendedCrew.AsReadOnly(); }
    }

    public ReadOnlyCollection<Person> PeopleWithPaths {
        get { return _peopleWithPaths.AsReadOnly(); }
    }

    public ShipPart CurrentAmmoSupplier {
        get { return p_currentAmmoSupplier; }
        private set {
            // Unlinks from the old supplier's user list before linking to the new one, so a part
            // is never listed under two suppliers.
            if (value != p_currentAmmoSupplier) {
                if (p_currentAmmoSupplier != null) {
                    p_currentAmmoSupplier._currentAmmoUsers.Remove(this);
                }
                p_currentAmmoSupplier = value;
                if (p_currentAmmoSupplier != null) {
                    p_currentAmmoSupplier._currentAmmoUsers.Add(this);
                }
            }
        }
    }

    public ReadOnlyCollection<ShipPart> CurrentAmmoUsers {
        get { return _currentAmmoUsers.AsReadOnly(); }
    }

    /// <summary>
    /// This function is called 0 frames after the dep script is loaded
    /// </summary>
    public void Awake0() {
        // Captured before any damage so damage fractions and repairs have fixed maximums.
        _maxHP = HitPoints;
        _maxStructure = StructurePoints;
        _normalMaterial = renderer.sharedMaterial;
        _curMaterial = _normalMaterial;
        _originalMaterial = renderer.sharedMaterial;
        _originalMaterialColor = _originalMaterial.color;
        _targetInfo = new TargetInfo(this);
        // With MaxAmmo 0 the setter sees no change and skips the indicators, which is why they are
        // refreshed explicitly next.
        CurAmmo = MaxAmmo;
        UpdateAmmoIndicators();
        UpdateMaterial();
    }

    /// <summary>
    /// This function is called 0 frames after the script is enabled.
    /// </summary>
    public void OnEnable2() {
        if (Ship.Parts != null) {
            Ship.Parts.AddPart(this);
        }
    }

    public override void OnDisable () {
        base.OnDisable ();
        if (Ship.Parts != null) {
            Ship.Parts.RemovePart(this);
        }
    }

    public void AddCurrentCrew(Person person) {
        // Reads CanOperate before the change so OnCanOperate fires only on the transition, for
        // example when the second of two required crew arrives.
        bool canOperate = CanOperate;
        _currentCrew.Add(person);
        if (!canOperate && CanOperate) {
            OnCanOperate();
        }
    }

    public void RemoveCurrentCrew(Person person) {
        bool canOperate = CanOperate;
        _currentCrew.Remove(person);
        if (canOperate && !CanOperate) {
            OnCannotOperate();
        }
    }

    public void AddIntendedCrew(Person person) {
        _intendedCrew.Add(person);
    }
    
    public void RemoveIntendedCrew(Person person) {
        _intendedCrew.Remove(person);
    }

    public void AddPersonWithPath(Person person) {
        _peopleWithPaths.Add(person);
    }
    
    public void RemovePersonWithPath(Person person) {
        _peopleWithPaths.Remove(person);
    }

    public void UpdateCurrentAmmoSupplier() {
        // Without operation or any suppliers the link is cleared.
        if (CanOperate && Ship.Parts.PartsSupplyingAmmo.Count > 0) {
            PathNode startPathNode = new PathNode(this, true);
            List<KeyValuePair<double, ShipPart>> closestParts
                = new List<KeyValuePair<double, ShipPart>>(Ship.Parts.PartsSupplyingAmmo.Count);
            foreach (ShipPart curPart in Ship.Parts.PartsSupplyingAmmo) {
                PathNode curPathNode = new PathNode(curPart, false);
                double distance = Ship.Parts.EstimateDistanceBetween(startPathNode, curPathNode);
                closestParts.Add(new KeyValuePair<double, ShipPart>(distance, curPart));
            }
            // Estimates are sorted ascending, and the real pathfinding below runs only for a
            // supplier whose estimate is below the best path length found so far.
            closestParts.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));
            ShipPart closestPart = null;
            double closestDistance = float.MaxValue;
            foreach (var kvp in closestParts) {
                ShipPart supplierPart = kvp.Value;
                PathNode supplierPathNode = new PathNode(supplierPart, false);
                double curDist = kvp.Key;
                if (curDist < closestDistance) {
                    CompletedPath<PathNode> path
                        = Ship.Parts.Pathfinder.FindShortestPath(startPathNode, supplierPathNode, int.MaxValue);
                    // A supplier with no path is never chosen; if none is reachable the link
                    // becomes null.
                    if (path != null && path.TotalLength < closestDistance) {
                        closestPart = supplierPart;
                        closestDistance = path.TotalLength;
                    }
                }
            }
            CurrentAmmoSupplier = closestPart;
        } else {
            CurrentAmmoSupplier = null;
        }
    }

    public void OnCollision(float shipMass, float otherMass, Vector3 impactForceSum) {
        int operationalDamage = Constants.Global.GetCollisionOperationalDamage(shipMass, otherMass, impactForceSum);
        int structuralDamage = Constants.Global.GetCollisionStructuralDamage(shipMass, otherMass, impactForceSum);
        // Absorption is taken off each raw amount, for example raw 25 with absorption 10 leaves
        // 15; zero or negative results are dropped.
        operationalDamage = Mathf.Max(0, operationalDamage - ImpactDamageAbsorption);
        structuralDamage = Mathf.Max(0, structuralDamage - ImpactStructureAbsorption);
        if (operationalDamage > 0 || structuralDamage > 0) {
            // Sent to every peer, with the part identified by its grid Column and Row.
            Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All,
                                 Column, Row, operationalDamage, structuralDamage);
        }
    }

    public void OnDamage(int operationalDamage, int structuralDamage) {
        bool updateMaterial = false;
        // Hit points are only reduced while above zero, so OnCannotOperate fires once, when they
        // first reach zero.
        if (HitPoints > 0) {
            HitPoints -= operationalDamage;
            HitPoints = Mathf.Max(0, HitPoints);
            if (HitPoints <= 0) {
                OnCannotOperate();
            } else {
                updateMaterial = true;
            }
            if (HitPoints < _maxHP || StructurePoints < _maxStructure) {
                // Repair suppliers never enter the repair list.
                if (!IsRepairSupplier) {
                    Ship.Parts.AddPartNeedingRepairs(this);
                }
            }
        }
        // Structure keeps taking damage after HP is gone; at zero the ship is signalled to split
        // and the part's object is destroyed.
        if (StructurePoints > 0) {
            StructurePoints -= structuralDamage;
            StructurePoints = Mathf.Max(0, StructurePoints);
            updateMaterial = true;
            if (StructurePoints <= 0) {
                Ship.SignalSplitNonContiguousParts();
                Destroy(gameObject);
            }
        }
        if (updateMaterial) {
            UpdateMaterial();
        }
    }

    public void OnRepair() {
        // Returns when HP is full, without restoring structure.
        if (HitPoints >= _maxHP) {
            return;
        }
        int wasHitPoints = HitPoints;
        // Each call restores a fixed share of the maximum, for example 1000 * 0.5 = 500, so a part
        // at 0 HP is full after two calls.
        HitPoints += (int)(_maxHP * RepairRate);
        HitPoints = Mathf.Min(_maxHP, HitPoints);
        StructurePoints += (int)(_maxStructure * RepairRate);
        StructurePoints = Mathf.Min(_maxStructure, StructurePoints);
        // Only a part that was at 0 HP becomes operable again, and only with its crew; one short
        // of crew becomes operable when they arrive (AddCurrentCrew).
        if (wasHitPoints <= 0 && CanOperate) {
            OnCanOperate();
        }
        // Leaves the repair list only once both HP and structure are full.
        if (HitPoints >= _maxHP && StructurePoints >= _maxStructure && !IsRepairSupplier) {
            Ship.Parts.RemovePartNeedingRepairs(this);
        }
        UpdateMaterial();
    }

    public void AddMoveShadow() {
        // Only one shadow exists at a time; a second call does nothing while one is present.
        if (_moveShadow == null && Ship.PlayerInput != null && Ship.PlayerInput.MoveTo != null) {
            _moveShadow = (Transform)Instantiate(MoveShadow);
            _moveShadow.parent = Ship.PlayerInput.MoveTo;
            Vector3 shadowPos = Ship.PlayerInput.transform.localPosition;
            Vector3 shadowRelativeTo = transform.localPosition - shadowPos;
            // Rotates the part's offset from PlayerInput by minus PlayerInput's z angle, so the
            // shadow sits at the same spot relative to the MoveTo target as the part does relative
            // to the ship.
            float shadowAngle = -Ship.PlayerInput.transform.localEulerAngles.z * Mathf.Deg2Rad;
            float shadowAngle_cos = Mathf.Cos(shadowAngle);
            float shadowAngle_sin = Mathf.Sin(shadowAngle);
            shadowRelativeTo = new Vector3(shadowRelativeTo.x * shadowAngle_cos - shadowRelativeTo.y * shadowAngle_sin,
                                           shadowRelativeTo.x * shadowAngle_sin + shadowRelativeTo.y * shadowAngle_cos,
                                           shadowRelativeTo.z);
            _moveShadow.localPosition = shadowRelativeTo;
            Vector3 shadowRotationRelativeTo = Ship.PlayerInput.transform.localEulerAngles;
            _moveShadow.localEulerAngles = transform.localEulerAngles - shadowRotationRelativeTo;
        }
    }

    /// <summary>
    /// Force spawn one person at a random place within the confines of this part.
    /// </summary>
    public void SpawnOnePerson() {
        Person personPrefab = Constants.Global.PersonPrefab;
        // The 0.01 inset keeps the spawn strictly inside the footprint, for example Column 3 and
        // width 2 give x in 3.01 to 4.99.
        float posX = Random.Range(Column + 0.01f, Column + GetSRWidth() - 0.01f);
        float posY = Random.Range(Row + 0.01f, Row + GetSRHeight() - 0.01f);
        Ship.People.InstantiatePerson(personPrefab, new Vector2(posX, posY));
    }

    public void DeletePeople() {
        // Snapshots CurrentPeople, a lazy query over Ship.People, before destroying anyone.
        foreach (var person in new List<Person>(CurrentPeople)) {
            Destroy(person.gameObject);
        }
    }

    public void RemoveMoveShadow() {
        if (_moveShadow != null) {
            Destroy(_moveShadow.gameObject);
        }
    }

    /// <summary>
    /// Update the position and rotation of this dep's gameObject.
    /// </summary>
    public void UpdateTransform() {
        BoundRotation();
        // For example Column 2, Row 5, Width 1, Height 3 and Rotation 1 give a 3x1 footprint
        // centred at (3.5, 5.5), rotated 90 degrees.
        Vector2 sc = GetSRCenter();
        if (transform.localPosition != (Vector3)sc) {
            transform.localPosition = sc;
        }
        if (transform.localEulerAngles.z != Rotation * 90) {
            transform.localEulerAngles = new Vector3(0, 0, Rotation * 90);
        }
    }

    public void BoundRotation() {
        // For example -1 becomes 3 and 5 becomes 1.
        while (Rotation < 0) { Rotation += 4; }
        while (Rotation > 3) { Rotation -= 4; }
    }

    public Vector2 GetSRCenter() {
        int srWidth = GetSRWidth();
        int srHeight = GetSRHeight();
        return new Vector2(Column + srWidth / 2f, Row + srHeight / 2f);
    }

    /// <summary>
    /// Get the width of this dep in shipgrid reference frame.
    /// </summary>
    public int GetSRWidth() {
        if (Rotation % 2 == 0) {
            return Width;
        }
        return Height;
    }

    /// <summary>
    /// Return the height of this dep in shipgrid reference frame.
    /// </summary>
    public int GetSRHeight() {
        if (Rotation % 2 == 0) {
            return Height;
        }
        return Width;
    }

    public IEnumerable<ColRow> ColRowGrid() {
        return ColRow.Grid(Column, Row, GetSRWidth(), GetSRHeight());
    }

    public IEnumerable<ColRow> AdjacentToGrid() {
        return ColRow.AdjacentToGrid(Column, Row, GetSRWidth(), GetSRHeight());
    }

    public IEnumerable<ColRow> Prohibited() {
        int left, top, right, bottom;
        // Each quarter turn shifts which unrotated margin faces each grid side; with Rotation 1
        // the top margin faces left.
        switch (Rotation) {
            case 1:
                left = ProhibitTop;
                top = ProhibitRight;
                right = ProhibitBottom;
                bottom = ProhibitLeft;
                break;
            case 2:
                left = ProhibitRight;
                top = ProhibitBottom;
                right = ProhibitLeft;
                bottom = ProhibitTop;
                break;
            case 3:
                left = ProhibitBottom;
                top = ProhibitLeft;
                right = ProhibitTop;
                bottom = ProhibitRight;
                break;
            default:
                left = ProhibitLeft;
                top = ProhibitTop;
                right = ProhibitRight;
                bottom = ProhibitBottom;
                break;
        }
        // Yields the footprint first, then side strips for each row and top and bottom strips for
        // each column; diagonal corner cells are never included.
        foreach (var cr in ColRowGrid()) {
            yield return cr;
        }
        int srWidth = GetSRWidth();
        int srHeight = GetSRHeight();
        for (int r = Row; r < Row + srHeight; r++) {
            for (int c = Column - left; c < Column; c++) {
                yield return new ColRow(c, r);
            }
            for (int c = Column + srWidth; c < Column + srWidth + right; c++) {
                yield return new ColRow(c, r);
            }
        }
        for (int c = Column; c < Column + srWidth; c++) {
            for (int r = Row - bottom; r < Row; r++) {
                yield return new ColRow(c, r);
            }
            for (int r = Row + srHeight; r < Row + srHeight + top; r++) {
                yield return new ColRow(c, r);
            }
        }
    }

    public void MarkContiguousParts(HashSet<ShipPart> contiguousParts) {
        if (contiguousParts == null) {
            throw new System.ArgumentNullException("contiguousParts");
        }
        var exploreQueue = new Queue<ShipPart>();
        // Breadth-first flood fill over parts touching each other's edges. Parts already in the
        // set count as visited and are not explored, so the caller can pass one set across several
        // calls.
        contiguousParts.Add(this);
        exploreQueue.Enqueue(this);
        while (exploreQueue.Count > 0) {
            var part = exploreQueue.Dequeue();
            foreach (var cr in part.AdjacentToGrid()) {
                var curPart = Ship.Parts.GetPartAt(cr);
                if (curPart != null && !contiguousParts.Contains(curPart)) {
                    contiguousParts.Add(curPart);
                    exploreQueue.Enqueue(curPart);
                }
            }
        }
    }

    public void UpdateMaterial() {
        if (renderer == null) {
            return;
        }
        Color color = _originalMaterialColor;
        // An invalid part is tinted to its red channel only.
        if (IsInvalid) {
            color.g = 0f;
            color.b = 0f;
        }
        // During a game only assigned crew counts; otherwise, for example in the builder, anyone
        // standing on the part counts.
        int crewOrPeopleCount = GameLogic.Current != null ? CurrentCrew.Count : CurrentPeople.Count();
        if (crewOrPeopleCount < MinCrew) {
            // The darkening for too few crew is shown only on the owning side or in the builder.
            if (Ship.networkView.isMine || BuilderUI.Current != null) {
                color.r *= 0.5f;
                color.g *= 0.5f;
                color.b *= 0.5f;
            }
        }
        float damage;
        if (HitPoints > 0) {
            // For example _maxHP 1000 and HitPoints 250 give damage 0.75; at zero HP the structure
            // fraction and StructureMaterial are used instead.
            damage = (_maxHP - HitPoints) / (float)_maxHP;
            if (_curMaterial != _normalMaterial) {
                renderer.sharedMaterial = _normalMaterial;
                _curMaterial = _normalMaterial;
            }
        } else {
            damage = (_maxStructure - StructurePoints) / (float)_maxStructure;
            if (_curMaterial != StructureMaterial) {
                renderer.sharedMaterial = StructureMaterial;
                _curMaterial = StructureMaterial;
            }
        }
        // Only a tinted or damaged part writes through renderer.material, which gives the renderer
        // its own material copy; otherwise it returns to the shared one.
        if (color != _originalMaterialColor || damage != 0) {
            renderer.material.color = color;
            renderer.material.SetFloat("_Damage", damage);
        } else if (renderer.sharedMaterial != _originalMaterial) {
            renderer.sharedMaterial = _curMaterial;
        }
    }

    public Order GetContextOrder() {
        // Checks run in priority order: missing crew first, then supply roles, then movement for
        // parts needing no crew.
        if (IntendedCrew.Count < MinCrew) {
            return new CrewOrder(this);
        }
        if (IsAmmoSupplier && CanOperate) {
            return new AmmoSupplyOrder(this);
        }
        if (IsRepairSupplier && CanOperate) {
            return new RepairOrder(this);
        }
        if (MinCrew == 0) {
            return new MoveOrder(this);
        }
        return null;
    }

    public void DrawSelectionOverlay() {
        GL.PushMatrix();
        GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
        // Draws in the parent's space, where the grid Rect is expressed, using Camera.current.
        GL.modelview = Camera.current.worldToCameraMatrix * transform.parent.localToWorldMatrix;
        SelectionBox.SetPass(0);
        GL.Begin(GL.LINES);
        var rect = Rect;
        // Vertices pair up into four separate segments forming the rectangle outline.
        GL.Vertex3(rect.xMin, rect.yMin, 0f);
        GL.Vertex3(rect.xMin, rect.yMax, 0f);
        GL.Vertex3(rect.xMin, rect.yMax, 0f);
        GL.Vertex3(rect.xMax, rect.yMax, 0f);
        GL.Vertex3(rect.xMax, rect.yMax, 0f);
        GL.Vertex3(rect.xMax, rect.yMin, 0f);
        GL.Vertex3(rect.xMax, rect.yMin, 0f);
        GL.Vertex3(rect.xMin, rect.yMin, 0f);
        GL.End();
        GL.PopMatrix();
        foreach (var psc in GetComponentsInChildren<ShipPartComponent>()) {
            psc.DrawSelectionOverlay();
        }
    }

    public TurretBase.TargetInfo GetTargetInfo() {
        // One TargetInfo is reused, so each call clears the cached values any earlier caller saw.
        _targetInfo.Reset();
        return _targetInfo;
    }

    public override string ToString() {
        return this.name + " " + this.IntRect;
    }

    private void OnCanOperate() {
        if (Ship.PlayerInput != null) {
            Ship.PlayerInput.ResetCachedAccelerations();
        }
        if (Ship.Parts != null) {
            if (MaxAmmo > 0) {
                Ship.Parts.AddPartUsingAmmo(this);
            }
            if (IsAmmoSupplier) {
                Ship.Parts.AddPartSupplyingAmmo(this);
            }
        }
        // Unity's bool conversion is false once the object is destroyed, so a dying part skips its
        // material update.
        if (this) {
            UpdateMaterial();
        }
    }

    private void OnCannotOperate() {
        if (Ship.PlayerInput != null) {
            Ship.PlayerInput.ResetCachedAccelerations();
        }
        if (Ship.Parts != null) {
            if (MaxAmmo > 0) {
                Ship.Parts.RemovePartUsingAmmo(this);
            }
            if (IsAmmoSupplier) {
                Ship.Parts.RemovePartSupplyingAmmo(this);
            }
        }
        // Also removes this part from its supplier's user list.
        CurrentAmmoSupplier = null;
        if (this) {
            UpdateMaterial();
        }
    }

    private void UpdateAmmoIndicators() {
        for (int i = 0; i < AmmoIndicators.Length; i++) {
            // Indicator i is shown while CurAmmo exceeds i, for example 2 ammo lights the first
            // two.
            AmmoIndicators[i].active = CurAmmo > i;
        }
    }

    public class TargetInfo : TurretBase.TargetInfo {

        private readonly ShipPart _part;
        private Vector3 cachedVelocity;
        /// <summary>
        /// Cached until Reset; the first turret to ask sets the value returned to every later
        /// turret.
        /// </summary>
        private Vector3? correctedPos = null;
        private float? squareDist = null;
        private int lastVelCalcFrame = int.MinValue;

        public TargetInfo(ShipPart part) {
            this._part = part;
        }

        public override bool IsAlive {
            // Unity's overloaded equality makes a destroyed part compare equal to null, so it
            // counts as dead.
            get { return _part != null; }
        }

        public override Vector3 Position {
            get { return _part.transform.position; }
        }

        public override Vector3 GetCorrectedPos(TurretBase turret) {
            if (turret is BulletTurret) {
                BulletTurret bulletTurret = (BulletTurret)turret;
                if (correctedPos == null) {
                    float dist = Vector3.Distance(_part.transform.position, turret.transform.position) - bulletTurret.BulletSpawnDist;
                    Vector3 relativeVelocity = GetPartVelocity() - bulletTurret.CurVelocity;
                    // Lead estimate: flight time is distance past the bullet spawn point over
                    // bullet speed, for example (20 - 2) / 60 = 0.3 s, and relative velocity (10,
                    // 0) moves the aim 3 units in x.
                    correctedPos = _part.transform.position + relativeVelocity * (dist / bulletTurret.InitialBulletVelocity);
                    // Two more passes re-measure the distance to the predicted point and recompute
                    // the lead from the part's current position.
                    for (int i = 0; i < 2; i++) {
                        dist = Vector3.Distance(correctedPos.Value, turret.transform.position) - bulletTurret.BulletSpawnDist;
                        correctedPos = _part.transform.position + relativeVelocity * (dist / bulletTurret.InitialBulletVelocity);
                    }
                }
                return correctedPos.Value;
            }
            return _part.transform.position;
        }

        public override float GetSquareDistance(TurretBase turret) {
            if (squareDist == null) {
                squareDist = (GetCorrectedPos(turret) - turret.transform.position).sqrMagnitude;
            }
            return squareDist.Value;
        }

        public override void Reset() {
            correctedPos = null;
            squareDist = null;
        }

        private Vector3 GetPartVelocity() {
            // Velocity is sampled once per frame and is zero when the ship has no rigidbody.
            if (Time.frameCount != lastVelCalcFrame) {
                cachedVelocity = _part.Ship.rigidbody != null
                                   ? _part.Ship.rigidbody.GetPointVelocity(_part.transform.position)
                                   : Vector3.zero;
                lastVelCalcFrame = Time.frameCount;
            }
            return cachedVelocity;
        }
    }
}
