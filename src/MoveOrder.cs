/*
 * Sends a person to a ship part and ends their order when they arrive. It stays valid only while
 * the part exists and is on the person's ship.
 */
using UnityEngine;
using System;

public class MoveOrder : Order {
    private readonly ShipPart _part;
    
    public MoveOrder(ShipPart part) {
        if(part == null) {
            throw new ArgumentNullException("part");
        }
        _part = part;
    }
    
    public override bool IsValid(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        return _part != null && _part.Ship == person.Ship;
    }
    
    public override PathNode? GetDestination(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        // The target is the part as a whole, not a specific grid space within it.
        return new PathNode(_part);
    }
    
    public override void OnArrived(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        // Clearing the order on arrival makes the move a one-time trip.
        person.CurrentOrder = null;
    }
}
