using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CrewOrder : Order {
    private readonly ShipPart _part;
    private readonly List<Person> _arrivedPeople = new List<Person>();
    
    public CrewOrder(ShipPart part) {
        if(part == null) {
            throw new ArgumentNullException("part");
        }
        _part = part;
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
        // A full part still counts as valid for people already following, so existing crew are not
        // dropped when the minimum is reached.
        return _part != null && _part.Ship == person.Ship && (_part.IntendedCrew.Count < _part.MinCrew || Followers.Contains(person));
    }
    
    public override PathNode? GetDestination(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        // if person hasn't arrived at his destination within the crew, go there
        if(!_arrivedPeople.Contains(person)) {
            // Recomputed on every query until arrival, so the chosen space shifts as other crew
            // claim spaces.
            return new PathNode(GetDestinationInPart(person, _part));
        } else {
            return null;
        }
    }
    
    public override void OnArrived(Person person) {
        // Arrival can be reported more than once; the list guards against adding the same person
        // to current crew twice.
        if(!_arrivedPeople.Contains(person)) {
            _arrivedPeople.Add(person);
            _part.AddCurrentCrew(person);
        }
    }
    
    protected override void OnFollowerAdded(Person person) {
        // NOTE: this should be the only place where AddIntendedCrew is called for a particular person
        _part.AddIntendedCrew(person);
    }
    
    protected override void OnFollowerRemoved(Person person) {
        // Current crew removal runs even for people who never arrived; the part must tolerate
        // removing an absent person.
        _part.RemoveCurrentCrew(person);
        _part.RemoveIntendedCrew(person);
    }
    
    private static ColRow GetDestinationInPart(Person person, ShipPart part) {
        // get the spaces not occupied by other intended crew of the part
        List<ColRow> allPartSpaces = new List<ColRow>(part.ColRowGrid());
        foreach(Person p in part.IntendedCrew) {
            if(p != person) {
                if(p.Destination != null) {
                    // Other crew claim their destination if they have one, else the space they
                    // stand on.
                    allPartSpaces.Remove(p.Destination.Value.ColRow);
                } else {
                    allPartSpaces.Remove(p.CurrentColRow);
                }
            }
        }
        
        ColRow currentColRow = person.CurrentColRow;
        
        // Falls back to the part's first space when every space is claimed, so several people may
        // share it.
        ColRow bestColRow = part.ColRowGrid().First();
        int minDistance = int.MaxValue;
        
        foreach(ColRow colRow in allPartSpaces) {
            // The distance from one grid space to another is the sum of the differences between their columns and rows.
            int distance = Mathf.Abs(currentColRow.Column - colRow.Column) + Mathf.Abs(currentColRow.Row - colRow.Row);
            if(distance < minDistance) {
                bestColRow = colRow;
                minDistance = distance;
            }
        }
        
        return bestColRow;
    }
}
