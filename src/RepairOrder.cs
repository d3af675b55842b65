/*
 * Followers shuttle between a repair bay and damaged parts of their own ship. A person without
 * supplies is sent to the bay and takes one when the bay can operate. A person carrying a supply
 * is sent to a receiver picked at random, weighted by damage; on arrival it is repaired through an
 * RPC and the supply is dropped. Each follower's receiver lives in _receivers and is cleared,
 * along with any carried supply, when the follower leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using Halfling;
using Rect = UnityEngine.Rect;

public class RepairOrder : Order
{
    readonly ShipPart _repairBay;
    /// <summary>
    /// Current repair target per follower; a null value means nothing needs repair, so the follower
    /// heads back to the bay.
    /// </summary>
    readonly Dictionary<Person, ShipPart> _receivers = new Dictionary<Person, ShipPart>();

    public RepairOrder(ShipPart repairBay)
    {
        if (repairBay == null)
        {
            throw new System.ArgumentNullException("repairBay");
        }

        _repairBay = repairBay;
    }

    public override bool DeselectUponIssuing
    {
        get { return true; }
    }

    public override bool IsValid(Person person)
    {
        if (person == null)
        {
            throw new System.ArgumentNullException("person");
        }

        return _repairBay != null
            && _repairBay.Ship == person.Ship;
    }

    public override PathNode? GetDestination(Person person)
    {
        if (person == null)
        {
            throw new System.ArgumentNullException("person");
        }

        if (person.CarryingRepair)
        {
            // Walk to the receiving part
            ShipPart receiver = _receivers[person];
            // Picks a new receiver when the current one is gone, belongs to another ship, or is
            // already at full health.
            if (receiver == null
             || receiver.Ship != person.Ship
             || receiver.HitPoints >= receiver.OriginalPrefab.HitPoints)
            {
                UpdatePersonReceiver(person);
                receiver = _receivers[person];
            }
            return receiver != null
                 ? new PathNode(receiver, false) : new PathNode(_repairBay, false);
        }
        else
        {
            // Walk to the repair bay
            return new PathNode(_repairBay, false);
        }
    }

    public override void OnArrived(Person person)
    {
        if (person.CarryingRepair)
        {
            // Try repairing the receiving part
            ShipPart receiver = _receivers[person];
            if (receiver != null
             && !receiver.IsRepairSupplier
             && receiver.HitPoints < receiver.OriginalPrefab.HitPoints)
            {
                // Ship could be destroyed since last check
                if (receiver.Ship.networkView.isMine)
                {
                    // Only the peer owning the receiver's ship sends the repair RPC to all peers,
                    // but the supply is dropped on whichever peer runs this.
                    receiver.Ship.networkView.RPC("OnPartRepairRPC", RPCMode.All, receiver.Column, receiver.Row);
                }

                // Drop off resource
                person.CarryingRepair = false;
            }
            else
            {
                // Reset the receiver, hopefully the next one won't fail
                UpdatePersonReceiver(person);
            }
        }
        else
        {
            // Attempt to get a resource
            if (_repairBay.CanOperate)
            {
                // Successfully take a resource
                person.CarryingRepair = true;
                // Choosing the receiver at pickup gives the next GetDestination call an entry for
                // this person.
                UpdatePersonReceiver(person);
            }
        }
    }

    protected override void OnFollowerRemoved(Person person)
    {
        // M'usn't be carrying a resource if the order is not there to (eventually) retrieve it in time
        person.CarryingRepair = false;
        _receivers.Remove(person);
    }

    void UpdatePersonReceiver(Person person)
    {
        var wheel = new RouletteWheel<ShipPart>();

        foreach (ShipPart part in person.Ship.Parts.PartsNeedingRepairs)
        {
            int originalHP = part.OriginalPrefab.HitPoints;
            int partHP = part.HitPoints;
            // Damage as a share of full health; for example, 30 of 100 hit points gives 0.7, so
            // that part is picked more often than one at 80 with 0.2.
            float percentNeedsRepair = (float)(originalHP - partHP) / (float)originalHP;
            if (percentNeedsRepair > 0)
            {
                wheel.Add(part, percentNeedsRepair);
            }
        }

        // If there are parts that need repairs, pick one randomly weighted by amount of damage
        if (wheel.Count > 0)
        {
            _receivers[person] = wheel.PickRandom().Object;
        }
        else
        {
            _receivers[person] = null;
        }
    }
}
