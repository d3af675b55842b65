using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A NetworkView is required because OnSerializeNetworkView syncs rotation and ammo.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public abstract class TurretBase : ShipPartComponent
{
    public Material TargetLine;
    [System.NonSerialized]
    public TargetInfo ManualTarget;

    /// <summary>
    /// Cached from GetRange in Awake0; changes to the range after that are not picked up.
    /// </summary>
    private float _range;
    private float _sqrRange;
    /// <summary>
    /// Rest angle in degrees, read from the local z angle at Awake0; the firing arc is centred on
    /// it.
    /// </summary>
    private float _naturalRotation;
    private float _reloadTimeRemaining;

    private TargetInfo _curTarget;

    #region Abstract methods


    /// <summary>
    /// Gets the weapon's maximum range in world units.
    /// </summary>
    /// <returns>The weapon's effective range</returns>
    protected abstract float GetRange();

    /// <summary>
    /// Gets the point in world space where projectiles should spawn.
    /// </summary>
    protected abstract Vector3 GetSpawnLoc();

    /// <summary>
    /// Gets the spawn direction, in world space.
    /// </summary>
    protected abstract Vector3 GetSpawnDirection();

    /// <summary>
    /// Called when the weapon is ready to fire.
    /// </summary>
    protected abstract void FireWeapon();

    #endregion


    #region Turret Settings Fields

    /// <summary>
    /// Total arc in degrees, centred on the rest angle; 0 or less makes the turret fixed, firing
    /// straight along its spawn direction.
    /// </summary>
    public float RotationArc = 360f;

    public float RotationSpeed = 360f;

    /// <summary>
    /// A shot is allowed only when the aim is within this many degrees of the desired angle.
    /// </summary>
    public float FireAngleThreshold = 1f;

    public float ReloadTime = 1f;

    public int AmmoUsedPerShot = 1;

    public float TargetSearchInterval = 1f;

    /// <summary>
    /// Maximum random candidates tested in one search, which caps the per-frame cost when many
    /// targets are in range.
    /// </summary>
    public int MaxSearchesPerFrame = 10;

    #endregion

    #region Searching Fields

    // Set far in the past so that the first search happens immediately
    private float _lastTargetSearchTime = -1000f;

    #endregion

    #region Searching Methods

    #region TargetInfo

    /// <summary>
    /// A class that contains information about potential targets for a turret.
    /// </summary>
    public abstract class TargetInfo
    {
        /// <summary>
        /// Gets whether or not the enemy is still valid.
        /// </summary>
        public abstract bool IsAlive { get; }

        /// <summary>
        /// Gets the actual position of the target.
        /// </summary>
        public abstract Vector3 Position { get; }

        /// <summary>
        /// Returns the position of the target corrected based on current velocity.
        /// </summary>
        public abstract Vector3 GetCorrectedPos(TurretBase turret);

        /// <summary>
        /// Returns the square distance between the target and the turret.
        /// </summary>
        public abstract float GetSquareDistance(TurretBase turret);

        /// <summary>
        /// Resets whether a target can be shot at.
        /// </summary>
        public abstract void Reset();
    }

    #endregion

    /// <summary>
    /// Shared static buffers reused across all turrets to avoid allocation; they must be left empty
    /// after each use.
    /// </summary>
    private static readonly List<TargetInfo> _tempTargetList = new List<TargetInfo>();
    private static readonly HashSet<ShipPart> _tempPartSet = new HashSet<ShipPart>();

    /// <summary>
    /// Checks if the given target is alive, within the turret's range and arc, and not blocked by allies.
    /// </summary>
    public bool IsValidTarget(TargetInfo target)
    {
        // Checks run cheapest first; the linecast for allies runs only when everything else
        // passes.
        return target != null && target.IsAlive &&
            target.GetSquareDistance(this) < _sqrRange &&
            IsTargetInArc(target.GetCorrectedPos(this)) &&
            !IsPathToTargetBlocked(target);
    }

    /// <summary>
    /// Example: with the rest angle at 90 and an arc of 120, targets from 30 to 150 degrees in the
    /// parent's frame pass.
    /// </summary>
    private bool IsTargetInArc(Vector2 correctedTargetPos)
    {
        // The parent frame is used so the angle matches localEulerAngles.z, which is what rotation
        // writes.
        var localTarget = transform.parent.InverseTransformPoint(correctedTargetPos);
        var targetAngle = Mathf.Atan2(localTarget.y, localTarget.x) * Mathf.Rad2Deg;
        return Mathf.Abs(Mathf.DeltaAngle(_naturalRotation, targetAngle)) <= RotationArc / 2;
    }

    private bool IsPathToTargetBlocked(TargetInfo target)
    {
        // Any collider on our own side's layers between muzzle and target blocks the shot.
        return Physics.Linecast(GetSpawnLoc(), target.GetCorrectedPos(this), Layers.GetAllegianceMask(Ship.Allegiance));
    }

    /// <summary>
    /// Gets the z-angle needed for the turret to face the target.
    /// </summary>
    /// <param name="target"></param>
    private float FindDesiredRotation(TargetInfo target)
    {
        // With no target the turret returns to its rest angle.
        if (target != null)
        {
            var correctedTarget = target.GetCorrectedPos(this);
            var localTarget = transform.parent.InverseTransformPoint(correctedTarget);

            return (Mathf.Atan2(localTarget.y, localTarget.x) * Mathf.Rad2Deg);
        }
        return _naturalRotation;
    }

    /// <summary>
    /// Gets an available target for this turret.
    /// </summary>
    /// <returns>A target within range, arc, and clear path, or null if none was found</returns>
    TargetInfo FindBestTarget()
    {
        // User targeting overrides pulses
        if (ManualTarget != null)
        {
            // Reset is called before validation so the target's per-check state starts fresh.
            ManualTarget.Reset();
            if (IsValidTarget(ManualTarget))
                return ManualTarget;
        }

        // Pulses may still be on cooldown, but we should keep targeting a
        //  good target if we have one
        if (_curTarget != null)
        {
            _curTarget.Reset();
            if (IsValidTarget(_curTarget))
                return _curTarget;
        }

        // Search for targets at most once per search interval
        if (Time.time - _lastTargetSearchTime < TargetSearchInterval)
            return null;
        // Add in jitter to the search time to stagger various parts of the algorithm, reducing spikes
        _lastTargetSearchTime = Time.time - Random.Range(0f, TargetSearchInterval);

        // Check random candidates until a valid one is found, up to the frame limit
        TargetInfo bestTarget = null;
        // Random picks, each rejected candidate removed by swapping in the last entry, give an
        // O(1) removal that never re-tests it.
        GetAvailableTargets(_tempTargetList);
        for (int i = 0; i < MaxSearchesPerFrame && _tempTargetList.Count > 0; i++)
        {
            int r = Random.Range(0, _tempTargetList.Count);
            TargetInfo candidate = _tempTargetList[r];
            if (IsValidTarget(candidate))
            {
                bestTarget = candidate;
                break;
            }

            // Remove the rejected candidate by swapping in the last entry
            _tempTargetList[r] = _tempTargetList[_tempTargetList.Count - 1];
            _tempTargetList.RemoveAt(_tempTargetList.Count - 1);
        }
        // Cleared on every path out, since the list is static and shared.
        _tempTargetList.Clear();
        return bestTarget;
    }

    /// <summary>
    /// Populates the provided list with available targets.
    /// </summary>
    /// <param name="targets"></param>
    private void GetAvailableTargets(List<TargetInfo> targets)
    {
        // Layer 12 is added to the enemy mask so those colliders are also gathered.
        var mask = Layers.GetEnemyMask(Ship.Allegiance) | 1 << 12;
        var enemies = Physics.OverlapSphere(transform.position, _range, mask);
        foreach (var enemy in enemies)
        {
            var t = enemy.GetComponent<Target>();
            if (t != null)
            {
                targets.Add(t.GetTargetInfo());
            }

            var partCollider = enemy.GetComponent<CombinedPartCollider>();
            if (partCollider != null)
            {
                // One combined collider covers many grid cells; the set makes sure each part is
                // added once even when it fills several cells.
                foreach (var pos in partCollider.ColRowGrid())
                {
                    var part = partCollider.Ship.Parts.GetPartAt(pos);
                    if (part != null && !_tempPartSet.Contains(part))
                    {
                        _tempPartSet.Add(part);
                        targets.Add(part.GetTargetInfo());
                    }
                }

                // Cleared for each collider because the set is static and shared between turrets.
                _tempPartSet.Clear();
            }


        }
    }

    #endregion

    public virtual void Awake0()
    {
        // GetRange is read once here, so subclasses must have their range ready by Awake0.
        _range = GetRange();
        _sqrRange = _range * _range;

        _naturalRotation = transform.localEulerAngles.z;
    }

    public virtual void Update0()
    {
        // Do not fire stuff if, in the unlikely situation, we are disabled during this frame
        if (!Part.CanOperate)
            return;

        // Do not fire unless I'm on the master instance.
        if (!networkView.isMine)
        {
            return;
        }

        bool readyToFire;

        // If the game logic is enabled and set to autofire, always fire
        if (GameLogic.Current != null && GameLogic.Current.AutoFire)
            readyToFire = true;

        // RotationArc of 0 means immobile
        else if (RotationArc <= 0f)
        {
            RaycastHit obsHit;
            // Fixed weapon: it fires only if an enemy lies on its line of fire within range.
            if (Physics.Raycast(GetSpawnLoc(), GetSpawnDirection(), out obsHit, _range,
                Layers.GetEnemyMask(Ship.Allegiance) | 1 << 12))
            {
                RaycastHit allyHit;
                if (Physics.Raycast(GetSpawnLoc(), GetSpawnDirection(), out allyHit, _range,
                    Layers.GetAllegianceMask(Ship.Allegiance)))
                {
                    // Fire only if we would hit an enemy before an ally
                    readyToFire = obsHit.distance < allyHit.distance;
                }
                else
                    readyToFire = true;
            }
            else
                readyToFire = false;
        }
        // Non-immobile weapons need to choose a target and turn towards it
        else
        {
            _curTarget = FindBestTarget();

            // Rotate to the desired angle
            var curRotation = transform.localEulerAngles;
            var desiredRotation = FindDesiredRotation(_curTarget);
            // Turning is capped at RotationSpeed degrees per second and takes the shortest way
            // around.
            curRotation.z = Mathf.MoveTowardsAngle(curRotation.z, desiredRotation, RotationSpeed * Time.deltaTime);
            transform.localEulerAngles = curRotation;

            // If we have a target and are aiming in its direction, OK to fire
            readyToFire = (_curTarget != null && Mathf.Abs(Mathf.DeltaAngle(desiredRotation, curRotation.z)) <= FireAngleThreshold);
        }

        // Needs a finished reload, enough ammo for a whole shot and a firing solution; the reload
        // does not count down on the frame a shot is fired.
        if (_reloadTimeRemaining <= 0f && AmmoUsedPerShot <= Part.CurAmmo && readyToFire)
        {
            FireWeapon();
            _reloadTimeRemaining = ReloadTime;
            Part.CurAmmo -= AmmoUsedPerShot;

            if (GameLogic.Current != null)
                GameLogic.Current.ShotsFired++;
        }
        else
        {
            _reloadTimeRemaining -= Time.deltaTime;
            // Clamped at zero so long idle periods do not build up a negative reload.
            _reloadTimeRemaining = Mathf.Max(0f, _reloadTimeRemaining);
        }
    }

    public virtual void OnSerializeNetworkView(BitStream stream)
    {
        Quaternion rotation = new Quaternion();
        int ammo = 0;

        // The same Serialize calls both write and read, so the order, rotation then ammo, must
        // match on both sides.
        if (stream.isWriting)
        {
            rotation = transform.rotation;
            ammo = Part.CurAmmo;
        }

        stream.Serialize(ref rotation);
        stream.Serialize(ref ammo);

        if (stream.isReading)
        {
            transform.rotation = rotation;
            Part.CurAmmo = ammo;
        }
    }

    public override void DrawSelectionOverlay()
    {
        DrawTargetLine(1);
    }

    /// <summary>
    /// alpha scales the line's opacity; the shared material's colour is put back afterwards so
    /// other users are not affected.
    /// </summary>
    public void DrawTargetLine(float alpha)
    {
        if (ManualTarget != null && ManualTarget.IsAlive)
        {
            GL.PushMatrix();
            // Uses the current camera's matrices so the line is drawn in world space.
            GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
            GL.modelview = Camera.current.worldToCameraMatrix;

            var oldColor = TargetLine.color;
            if (alpha != 1)
            {
                var newColor = TargetLine.color;
                newColor.a *= alpha;
                TargetLine.color = newColor;
            }
            TargetLine.SetPass(0);
            GL.Begin(GL.LINES);
            GL.Vertex(Part.transform.position);
            GL.Vertex(ManualTarget.Position);
            GL.End();

            if (alpha != 1)
                TargetLine.color = oldColor;

            GL.PopMatrix();
        }
    }
}
