/*
 * Runs a shuttle between a supplier part and the ammo-using parts on the same ship, with one unit
 * of ammo per trip. GetDestination sends an empty-handed person to the supplier and sends a
 * carrier to the receiver stored for them. OnArrived picks up ammo at the supplier, or drops one
 * unit into a receiver that is not full. Each pickup picks a receiver by a random draw weighted by
 * ammo desire. It is kept per person in _receivers and removed when the person stops following.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AmmoSupplyOrder : Order {
    private readonly ShipPart _supplier;
    /// <summary>
    /// Maps each carrier to their chosen receiver; a null value means no part wanted ammo when it
    /// was picked.
    /// </summary>
    private readonly Dictionary<Person, ShipPart> _receivers = new Dictionary<Person, ShipPart>();
    
    public AmmoSupplyOrder(ShipPart supplier) {
        if(supplier == null) {
            throw new ArgumentNullException("supplier");
        }
        _supplier = supplier;
    }
    
    public override bool DeselectUponIssuing {
        get {
            return true;
        }
    }
    
    public override bool IsValid(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        return _supplier != null && _supplier.Ship == person.Ship;
    }
    
    public override PathNode? GetDestination(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        if(person.CarryingAmmo) {
            // The entry is written when the person picks up ammo in OnArrived; the indexer throws
            // if no entry exists.
            ShipPart receiver = _receivers[person];
            // either receiver has been destroyed or is no longer an ammo user
            if(receiver == null || receiver.Ship != person.Ship || !receiver.CanOperate) {
                UpdatePersonReceiver(person);
                receiver = _receivers[person];
            }
            // A null result means no ammo user currently has positive desire.
            return receiver == null ? null : (PathNode?)new PathNode(receiver);
        } else {
            return new PathNode(_supplier);
        }
    }
    
    public override void OnArrived(Person person) {
        if(person.CarryingAmmo) {
            ShipPart receiver = _receivers[person];
            if(receiver.CurAmmo < receiver.MaxAmmo) {
                receiver.CurAmmo += 1;
                person.CarryingAmmo = false;
            } else {
                // A full receiver gets nothing, so the person keeps the ammo and is given a new
                // receiver.
                UpdatePersonReceiver(person);
            }
        } else {
            // If the supplier cannot operate, the person stays empty-handed and is routed back to
            // it.
            if(_supplier.CanOperate) {
                person.CarryingAmmo = true;
                UpdatePersonReceiver(person);
            }
        }
    }
    
    protected override void OnFollowerRemoved(Person person) {
        // the person is no longer following the order, so he should drop the ammo he is carrying
        person.CarryingAmmo = false;
        _receivers.Remove(person);
    }
    
    private void UpdatePersonReceiver(Person person) {
        Halfling.RouletteWheel<ShipPart> receivers = new Halfling.RouletteWheel<ShipPart>();
        foreach(ShipPart ammoUser in _supplier.CurrentAmmoUsers) {
            float desire = ammoUser.CurAmmoDesire;
            // Only parts with positive desire enter the draw.
            if(desire > 0) {
                receivers.Add(ammoUser, desire);
            }
        }
        if(receivers.Count > 0) {
            _receivers[person] = receivers.PickRandom().Object;
        } else {
            _receivers[person] = null;
        }
    }
}
