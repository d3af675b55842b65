/*
 * Drives one crew member on the ship grid. On the owning peer, the current order becomes a
 * destination, the person pathfinds to it and walks cell by cell, at a speed set by the part
 * underfoot and by nearby people on the same axis. The owner kills the person when no part remains
 * beneath them. Every peer tracks the occupied cell and reports changes to the ship's people list.
 * The Path setter keeps per-part path membership and corridor traffic in step with the active
 * path. UpdatePerson only moves toward _nextColRow; LateUpdatePerson handles arrival, replans, and
 * advances _nextColRow once the person sits exactly on a cell centre.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Halfling.Pathfinding;

[RequireComponent(typeof(NetworkTransform))]
[AddComponentMenu("People/Person")]
[RequireComponent(typeof(NetworkView))]
public class Person : ShipComponent
{
    public Rigidbody DeadInSpacePrefab;
    public Material IdleMaterial;
    public Material OrderedMaterial;
    public GameObject CarriedAmmo;
    public GameObject CarriedRepair;
    public Material SelectionBox;
    public Material PathLine;
    public float Speed = 4.0f;
    public float RotateSpeed = 360.0f;
    public float ConjestedRadius = 0.33f;

    /// <summary>
    /// Every enabled person on every ship; filled in OnEnable0 and emptied in OnDisable.
    /// </summary>
    static readonly List<Person> _allPeople = new List<Person>();

    /// <summary>
    /// Absolute cell being walked to; null means stand still, and UpdatePerson then does nothing.
    /// </summary>
    ColRow? _nextColRow = null;
    /// <summary>
    /// Movement made in the last UpdatePerson step; used to face the walking direction, and read by
    /// other people to classify this person's direction for congestion.
    /// </summary>
    Vector3 _posDiff = new Vector3();
    Order p_currentOrder = null;
    CompletedPath<PathNode> p_path = null;
    NetworkTransform _netTransform = null;
    /// <summary>
    /// Parts crossed by the current path, each registered once, so that exactly these can be
    /// unregistered when the path is replaced.
    /// </summary>
    readonly HashSet<ShipPart> p_partsInPath = new HashSet<ShipPart>();

    /// <summary>
    /// Switching orders detaches from the old order before attaching to the new one, so follower
    /// hooks such as RepairOrder dropping carried supplies run; assigning the same order again does
    /// nothing.
    /// </summary>
    public Order CurrentOrder
    {
        get { return p_currentOrder; }
        set
        {
            if (value != p_currentOrder)
            {
                // Order remove
                if (p_currentOrder != null)
                {
                    p_currentOrder.RemoveFollower(this);
                }

                // Order set
                p_currentOrder = value;

                // Order application
                if (p_currentOrder != null)
                {
                    p_currentOrder.AddFollower(this);
                }
            }
        }
    }
    /// <summary>
    /// Replacing the path first undoes the old path: it unregisters its parts and adds the negated
    /// result of the same per-node calculation to remove its traffic. Only then does it register
    /// the new path. Paths must hold only plain cell nodes or the setter throws.
    /// </summary>
    public CompletedPath<PathNode> Path
    {
        get { return p_path; }
        private set
        {
            if (value != p_path)
            {
                // Remove traffic of the old path, then the path components from the ShipParts' path-usage
                if (p_path != null)
                {
                    // ShipParts: path-usage remove
                    foreach (var part in p_partsInPath)
                    {
                        part.RemovePersonWithPath(this);
                    }
                    p_partsInPath.Clear();

                    // Traffic: remove from old path
                    if (Ship != null && Ship.Parts != null)
                    {
                        AddTrafficPerNodeOfPath(p_path, -TrafficPerNodeOfPath(p_path));
                    }
                }

                // New path
                if (value != null)
                {
                    // ShipParts: path-usage set (only one part per unique instance)
                    foreach (PathNode node in value.Path)
                    {
                        if (node.StartPart != null || node.EndPart != null)
                        {
                            throw new Exception("Internal error: path has a ShipPart in it.");
                        }
                        if (Ship != null && Ship.Parts != null)
                        {
                            ShipPart part = Ship.Parts.GetPartAt(node.ColRow);
                            // A path can cross several cells of one multi-cell part, so the set
                            // makes AddPersonWithPath run once per part.
                            if (!p_partsInPath.Contains(part))
                            {
                                part.AddPersonWithPath(this);
                                p_partsInPath.Add(part);
                            }
                        }
                    }

                    // Traffic: add from new path
                    if (Ship != null && Ship.Parts != null)
                    {
                        AddTrafficPerNodeOfPath(value, TrafficPerNodeOfPath(value));
                    }
                }

                p_path = value;
            }
        }
    }
    public PathNode? Destination
    {
        get;
        private set;
    }
    public bool CarryingAmmo
    {
        get
        {
            return CarriedAmmo != null && CarriedAmmo.active;
        }
        set
        {
            if (CarriedAmmo != null)
            {
                CarriedAmmo.active = value;
            }
        }
    }
    public bool CarryingRepair
    {
        get
        {
            return CarriedRepair != null && CarriedRepair.active;
        }
        set
        {
            if (CarriedRepair != null)
            {
                CarriedRepair.active = value;
            }
        }
    }
    /// <summary>
    /// Box centred on the local position, sized by the local scale; for example, position (3, 2)
    /// with scale 1 gives a rect starting at (2.5, 1.5) of size 1x1.
    /// </summary>
    public Rect Rect
    {
        get
        {
            return new Rect(transform.localPosition.x - transform.localScale.x / 2.0f
                          , transform.localPosition.y - transform.localScale.y / 2.0f
                          , transform.localScale.x
                          , transform.localScale.y);
        }
    }
    /// <summary>
    /// Cell under the person's centre, refreshed every LateUpdatePerson on every peer.
    /// </summary>
    public ColRow CurrentColRow
    {
        get;
        private set;
    }

    public static ReadOnlyCollection<Person> AllPeople
    {
        get
        {
            return _allPeople.AsReadOnly();
        }
    }

    #region Unity Messages
    public void Awake0()
    {
        CurrentColRow = GetCurrentColRow();
        CarryingAmmo = false;
        CarryingRepair = false;
        _netTransform = GetComponent<NetworkTransform>();
    }

    public void OnEnable0()
    {
        _allPeople.Add(this);
    }

    public void OnEnable2()
    {
        if (Ship.People != null)
        {
            Ship.People.AddPerson(this);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Path = null;
        CurrentOrder = null;
        _allPeople.Remove(this);
        if (Ship.People != null)
        {
            Ship.People.RemovePerson(this);
        }
    }

    /// <summary>
    /// On the owning peer only, adopts the order attached to the starting part if that order
    /// accepts this person.
    /// </summary>
    public void StartPerson()
    {
        if (!networkView.isMine)
        {
            return; // This enitity only moved by its owner
        }

        var part = GetCurrentPart();
        Order ctxOrder = part.GetContextOrder();
        if (ctxOrder != null && ctxOrder.IsValid(this))
        {
            CurrentOrder = ctxOrder; // Order due to existing in part's contexts
        }
    }

    public void UpdatePerson()
    {
        if (!networkView.isMine)
        {
            return; // This enitity only moved by its owner
        }

        // Move toward absolute _nextColRow
        var nextPos = PositionInColRow(_nextColRow);
        // Speed depends on the part underfoot: destroyed speed at zero or fewer hit points,
        // otherwise congested or normal travel speed.
        if (nextPos != null)
        {
            var part = GetCurrentPart();
            if (part != null)
            {
                float effectiveSpeed;

                if (part.HitPoints > 0)
                {
                    bool isCongested = GetIsCongested(nextPos.Value);
                    if (isCongested)
                    {
                        effectiveSpeed = part.PersonCongestedSpeed;
                    }
                    else
                    {
                        effectiveSpeed = part.PersonTravelSpeed;
                    }
                }
                else
                {
                    effectiveSpeed = part.PersonDestroyedSpeed;
                }

                // For example, Speed 4 times factor 0.5 over a 0.02 s frame moves 0.04 units.
                // MoveTowards never overshoots, so the person lands exactly on the cell centre,
                // which the exact equality checks in LateUpdatePerson rely on.
                float distancePerSec = Speed * effectiveSpeed * Time.deltaTime;
                var newPos = Vector3.MoveTowards(transform.localPosition, nextPos.Value, distancePerSec);
                _posDiff = newPos - transform.localPosition;

                transform.localPosition = newPos;

                // Look towards where we are going
                if (_posDiff != Vector3.zero)
                {
                    // Atan2 gives 0 degrees when moving right; after the 90 degree offset, moving
                    // up targets 0 degrees.
                    var currentAngle = Mathf.Atan2(_posDiff.y, _posDiff.x) * Mathf.Rad2Deg;
                    currentAngle -= 90.0f; // Model atlas is bad like that
                    var currentRot = transform.localEulerAngles.z;

                    // Turns at most RotateSpeed degrees per second, taking the shorter way round.
                    var newRot = Mathf.MoveTowardsAngle(currentRot, currentAngle, RotateSpeed * Time.deltaTime);

                    transform.localEulerAngles = new Vector3(0, 0, newRot);
                }
            }
        }
    }

    public void LateUpdatePerson()
    {
        // Update the person's current ColRow, regardless of whether the entity is networked
        ColRow newCurrentColRow = GetCurrentColRow();
        if (newCurrentColRow != CurrentColRow)
        {
            ColRow oldCurrentColRow = CurrentColRow;
            CurrentColRow = newCurrentColRow;
            Ship.People.UpdatePersonColRow(this, oldCurrentColRow);
        }

        // Routine that only the object's owner performs
        if (!networkView.isMine)
        {
            return;
        }

        var part = GetCurrentPart();
        // Having no part underfoot means the cell was lost, so the owner kills the person and
        // skips the rest of the frame.
        if (part == null)
        {
            Kill();
            return;
        }

        // Arrive at the order if we are there
        if (CurrentOrder != null && CurrentOrder.IsValid(this))
        {
            var curPos = transform.localPosition;
            var nextPos = PositionInColRow(_nextColRow);
            // Arrival counts only when the person is exactly on the centre of the target cell;
            // with _nextColRow null this compares against null and fails.
            if (curPos == nextPos)
            {
                var orderDest = CurrentOrder.GetDestination(this);
                if (orderDest != null)
                {
                    // A destination that is a part is reached by standing on any cell of that
                    // part; a plain cell destination needs that exact cell.
                    bool canBeAtDestination = orderDest.Value.EndPart != null && orderDest.Value.EndPart == part
                                            || orderDest.Value.EndPart == null && orderDest.Value.ColRow == CurrentColRow;
                    if (canBeAtDestination)
                    {
                        CurrentOrder.OnArrived(this);
                    }
                }
            }
        }

        // Get path to destination
        var oldDestination = Destination;
        // OnArrived may have changed the destination (RepairOrder switches between the bay and a
        // receiver), so the destination is fetched again; an invalid order is dropped.
        if (CurrentOrder != null && CurrentOrder.IsValid(this))
        {
            Destination = CurrentOrder.GetDestination(this);
        }
        else
        {
            Destination = null;
            CurrentOrder = null;
        }

        if (Destination != null)
        {
            // If destination changed OR our next cr is no longer available
            if (Path == null
             || Destination != oldDestination
             || !Ship.Parts.HasPartAt(_nextColRow.Value))
            {
                // Get shortest time path to destination
                var src = new PathNode(CurrentColRow);
                CompletedPath<PathNode> newPath;
                // Without permission this frame, the path is cleared and the person stops; because
                // Path is then null, the next frame tries again.
                if (Ship.Parts.GetPathfindPermission())
                {
                    newPath = Ship.Parts.Pathfinder.FindShortestPath(src, Destination.Value);
                }
                else
                {
                    newPath = null;
                }

                // Set the new path
                if (newPath != null)
                {
                    Path = StripPartsFromPath(newPath); // Don't want the person removing the destination part!

                    // Advances past the first node when more remain, so the target is the node
                    // after the path's start; a finished path leaves the target at its current
                    // node.
                    var iPath = (IPath<PathNode>)Path;
                    if (!iPath.IsFinished)
                    {
                        iPath.GetNextNode();
                    }
                    _nextColRow = iPath.CurrentNode.ColRow;
                }
                else
                {
                    Path = null;
                    _nextColRow = null;
                }
            }

            // Move to next column on path if at the current column
            if (Path != null)
            {
                var curPos = transform.localPosition;
                var nextPos = PositionInColRow(_nextColRow);
                // Each time the person reaches the target cell's centre, the following node
                // becomes the target.
                if (curPos == nextPos)
                {
                    var iPath = (IPath<PathNode>)Path;
                    if (!iPath.IsFinished)
                    {
                        _nextColRow = iPath.GetNextNode().ColRow;
                    }
                }
            }
        }
        else
        {
            // Stop on the spot
            Path = null;
            _nextColRow = null;
        }

        // Overlay arrow (must be called for either client or server).
        if (CurrentOrder != null)
        {
            renderer.sharedMaterial = OrderedMaterial;
        }
        else
        {
            renderer.sharedMaterial = IdleMaterial;
        }
    }

    public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // The owner writes and the other peers read with the same calls, so the transform and then
        // the ammo flag must stay in this order on both sides.
        _netTransform.OnSerializeNetworkView(stream, info);

        bool carryingAmmo = false;
        if (stream.isWriting)
        {
            carryingAmmo = CarryingAmmo;
        }

        // Manual copy of the data, because normal Sync<T> don't work with un-networked scripts
        stream.Serialize(ref carryingAmmo);

        if (stream.isReading)
        {
            CarryingAmmo = carryingAmmo;
        }
    }
    #endregion

    public void ResetPath()
    {
        Path = null;
    }

    #region Queries
    public void Kill()
    {
        // The view ID is allocated once here, so the corpse spawned on every peer shares one
        // network identity; this person is then removed across the network.
        NetworkViewID nvid = Network.AllocateViewID();
        networkView.RPC("SpawnDeadPersonInSpaceRPC",
                        RPCMode.All,
                        transform.position,
                        Quaternion.identity,
                        nvid);
        Network.Destroy(networkView.viewID);
    }

    public ShipPart GetCurrentPart()
    {
        if (Ship != null && Ship.Parts != null)
        {
            return Ship.Parts.GetPartAt(CurrentColRow);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Cell centre in ship-local space, keeping the current z; for example, {2, 3} gives (2.5, 3.5,
    /// z).
    /// </summary>
    public Vector3? PositionInColRow(ColRow? cr)
    {
        if (cr.HasValue)
        {
            return new Vector3(cr.Value.Column + 0.5f
                             , cr.Value.Row + 0.5f
                             , transform.localPosition.z);
        }
        else
        {
            return null;
        }
    }

    public void DrawSelectionOverlay()
    {
        // Selection
        GL.PushMatrix();
        GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
        GL.modelview = Camera.current.worldToCameraMatrix * transform.localToWorldMatrix;
        SelectionBox.SetPass(0);
        GL.Begin(GL.LINES);
        GL.Vertex3(-0.5f, -0.5f, 0); GL.Vertex3(-0.5f, 0.5f, 0);
        GL.Vertex3(-0.5f, 0.5f, 0); GL.Vertex3(0.5f, 0.5f, 0);
        GL.Vertex3(0.5f, 0.5f, 0); GL.Vertex3(0.5f, -0.5f, 0);
        GL.Vertex3(0.5f, -0.5f, 0); GL.Vertex3(-0.5f, -0.5f, 0);
        GL.End();
        GL.PopMatrix();

        // Path to destination
        if (Path != null)
        {
            GL.PushMatrix();
            GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
            GL.modelview = Camera.current.worldToCameraMatrix * Ship.transform.localToWorldMatrix;
            PathLine.SetPass(0);
            GL.Begin(GL.LINES);
            // Draws one segment in ship space for each pair of consecutive nodes, leaving out any
            // pair that involves a part node.
            for (int i = 0; i < Path.Path.Count - 1; i++) // Skip the final part
            {
                PathNode node = Path.Path[i];
                PathNode nextNode = Path.Path[i + 1];
                if (node.StartPart == null && nextNode.StartPart == null
                 && node.EndPart == null && nextNode.EndPart == null) // No part involved
                {
                    Vector3 pos = PositionInColRow(node.ColRow).Value;
                    Vector3 posNext = PositionInColRow(nextNode.ColRow).Value;
                    GL.Vertex(pos);
                    GL.Vertex(posNext);
                }
            }
            GL.End();
            GL.PopMatrix();
        }
    }
    #endregion

    #region Internals
    ColRow GetCurrentColRow()
    {
        return Ship.ColRowAtShipPoint((Vector2)transform.localPosition);
    }

    /// <summary>
    /// Drops the final node when it targets a part, copying the rest into a new path that keeps the
    /// original total length; otherwise returns the same instance. Expects at least one node.
    /// </summary>
    CompletedPath<PathNode> StripPartsFromPath(CompletedPath<PathNode> path)
    {
        if (path.Path[path.Path.Count - 1].EndPart != null)
        {
            var newPath = new List<PathNode>(path.Path.Count - 1);
            for (int i = 0; i < path.Path.Count - 1; i++)
            {
                newPath.Add(path.Path[i]);
            }
            return new CompletedPath<PathNode>(Ship.Parts, path.TotalLength, newPath.AsReadOnly());
        }
        else
        {
            return path;
        }
    }

    /// <summary>
    /// Checks the person's own cell and its four edge neighbours, stopping at the first congested
    /// one.
    /// </summary>
    bool GetIsCongested(Vector3 nextPos)
    {
        return GetIsCongested(CurrentColRow, nextPos)
            || GetIsCongested(CurrentColRow.Column - 1, CurrentColRow.Row, nextPos)
            || GetIsCongested(CurrentColRow.Column + 1, CurrentColRow.Row, nextPos)
            || GetIsCongested(CurrentColRow.Column, CurrentColRow.Row - 1, nextPos)
            || GetIsCongested(CurrentColRow.Column, CurrentColRow.Row + 1, nextPos);
    }

    bool GetIsCongested(ColRow cr, Vector3 nextPos)
    {
        var peopleAt = Ship.People.GetPeopleAt(cr);
        foreach (Person p in peopleAt)
        {
            if (p != this)
            {
                // Check if people are walking toward each other
                TrafficDirection ownDirection = TrafficInfo.DirectionFromVector(_posDiff);
                TrafficDirection otherDirection = TrafficInfo.DirectionFromVector(p._posDiff);
                if (TrafficInfo.AreDirectionsCongesting(ownDirection, otherDirection))
                {
                    Vector3 toNextPos = nextPos - transform.localPosition;
                    Vector3 toOther = p.transform.localPosition - transform.localPosition;
                    float dotSign = Vector3.Dot(toOther, toNextPos);
                    if (dotSign > 0)
                    {
                        // Check if people are close to each other
                        float distSq = (transform.localPosition - p.transform.localPosition).sqrMagnitude;
                        float minCongestedRange = ConjestedRadius + p.ConjestedRadius;
                        if (distSq <= minCongestedRange * minCongestedRange)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    bool GetIsCongested(int column, int row, Vector3 nextPos)
    {
        return GetIsCongested(new ColRow(column, row), nextPos);
    }

    /// <summary>
    /// Spreads one person's fixed traffic over the path's nodes; for example, an increase of 1 over
    /// 4 nodes gives 0.25 per node.
    /// </summary>
    static float TrafficPerNodeOfPath(CompletedPath<PathNode> path)
    {
        return Constants.Global.TrafficIncreasePerPerson / path.Path.Count;
    }

    /// <summary>
    /// Each step between consecutive nodes adds half the per-node amount, in the step's direction,
    /// to both the cell it leaves and the cell it enters, skipping cells without a part. A negative
    /// amount undoes an earlier addition.
    /// </summary>
    void AddTrafficPerNodeOfPath(CompletedPath<PathNode> path, float trafficPerNode)
    {
        float trafficPer2Nodes = trafficPerNode * 0.5f;
        for (int i = 0; i < path.Path.Count - 1; i++)
        {
            PathNode currNode = path.Path[i];
            ColRow src = currNode.ColRow;
            PathNode nextNode = path.Path[i + 1];
            ColRow dest = nextNode.ColRow;
            var dir = TrafficInfo.DirectionFromVector(dest.ToVector() - src.ToVector());
            if (Ship.Parts.HasPartAt(src))
            {
                Ship.Parts.GetTrafficAt(src)[dir] += trafficPer2Nodes;
            }
            if (Ship.Parts.HasPartAt(dest))
            {
                Ship.Parts.GetTrafficAt(dest)[dir] += trafficPer2Nodes;
            }
        }
    }
    #endregion

    [RPC]
    void SpawnDeadPersonInSpaceRPC(Vector3 pos, Quaternion rot, NetworkViewID nvid)
    {
        var rigidBody = (Rigidbody)Instantiate(DeadInSpacePrefab, pos, rot);
        rigidBody.networkView.viewID = nvid;
    }
}
