using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("People/Dead Person")]
public class DeadPerson : OrderedBehavior {
    /// <summary>
    /// Static, so the list spans the whole scene and is kept in step only through enable and
    /// disable.
    /// </summary>
    static readonly List<DeadPerson> _allDeadPeople = new List<DeadPerson>();
    /// <summary>
    /// Gets a list of all dead persons in the scene.
    /// The list is ordered by the dead persons enabling, though this shouldn't be relied upon.
    /// </summary>
    /// <value>All dead persons.</value>
    public static System.Collections.ObjectModel.ReadOnlyCollection<DeadPerson> AllDeadPeople {
        get { return _allDeadPeople.AsReadOnly(); }
    }
    
    public void OnEnable0() {
        _allDeadPeople.Add(this);
    }
    
    public override void OnDisable() {
        base.OnDisable();
        // base.OnDisable runs first, then this instance leaves the shared list.
        _allDeadPeople.Remove(this);
    }
    
    public void OnDamage(int damage) {
        // only networkView has authority to call Network.Destroy
        if(damage <= 0 || !networkView.isMine) {
            return;
        }
        
        Network.Destroy(networkView.viewID);
    }
}
