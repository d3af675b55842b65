using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;

public abstract class Order {
    #region Constructor
    protected Order() {}
    #endregion
    
    #region Followers
    private readonly List<Person> _followers = new List<Person>();
    public ReadOnlyCollection<Person> Followers {
        get { return _followers.AsReadOnly(); }
    }
    
    /// <summary>
    /// Duplicates throw rather than being ignored, so subclass hooks run exactly once per follower.
    /// </summary>
    public void AddFollower(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        if (_followers.Contains(person)) {
            throw new InvalidOperationException("The specified person is already following this order.");
        }
        // The follower is added before the hook runs, so OnFollowerAdded already sees the person
        // in Followers.
        _followers.Add(person);
        OnFollowerAdded(person);
    }
    
    public void RemoveFollower(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
        if (!_followers.Contains(person)) {
            throw new InvalidOperationException("The specified person is not following this order.");
        }
        // The follower is removed before the hook runs, so OnFollowerRemoved no longer sees the
        // person in Followers.
        _followers.Remove(person);
        OnFollowerRemoved(person);
    }
    #endregion
    
    /// <summary>
    /// Gets a value indicating whether this <see cref="Order"/> is valid for the specified person.
    /// For example, an Order to crew a chaingun would be invalid for a person that is dead.
    /// </summary>
    /// <param name="person">Person.</param>
    public abstract bool IsValid(Person person);
    
    /// <summary>
    /// Orders that return true let the issuer clear the selection after giving the order.
    /// </summary>
    public virtual bool DeselectUponIssuing {
        get {
            return false;
        }
    }
    
    /// <summary>
    /// Gets the destination of this order, given that you're at the specified place.
    /// For example, the location of the specific bunk to go to in a sleep order.
    /// </summary>
    /// <returns>The destination.</returns>
    /// <param name="person">Person.</param>
    public abstract PathNode? GetDestination(Person person);
    
    /// <summary>
    /// Base implementation only checks for null; overrides need not call it.
    /// </summary>
    public virtual void OnArrived(Person person) {
        if(person == null) {
            throw new ArgumentNullException("person");
        }
    }
    
    /// <summary>
    /// Raises the follower added event.
    /// </summary>
    /// <param name="person">Person.</param>
    protected virtual void OnFollowerAdded(Person person) {}
    protected virtual void OnFollowerRemoved(Person person) {}
}
