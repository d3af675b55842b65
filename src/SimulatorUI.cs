/*
 * Debug controls for the simulator scene. R spawns an asteroid at the cursor, and Delete destroys
 * the player-ship part under the cursor. A GUI button returns to the builder scene, and labels
 * show how many people are living and dead.
 */
using UnityEngine;

public class SimulatorUI : OrderedBehavior {
  public Asteroid AsteroidPrefab;
  
  // Event handlers
  public void Update0() {
    if (Input.GetKeyDown(KeyCode.R)) {
      Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      mousePos.z = AsteroidPrefab.transform.position.z;
      Instantiate(AsteroidPrefab, mousePos, Quaternion.identity);
    }
    
    if (Input.GetKeyDown(KeyCode.Delete)) {
      PartManager parts = GameLogic.Current.PlayerShip.Parts;
      ColRow colRow = GameLogic.Current.PlayerShip.ColRowAtScreenPoint(Input.mousePosition);
      ShipPart part = parts.GetPartAt(colRow);
      // Damage equal to the part's full HitPoints is applied.
      if (part != null) part.OnDamage(part.HitPoints);
    }
  }
  
  public void OnGUI0() {
    if (GUILayout.Button("Return to Builder")) {
      // The ship is reloaded from its file, and GameLogic is disabled before the builder scene
      // loads.
      ShipLoader.LoadShip(GameLogic.Current.PlayerShip.Filepath);
      GameLogic.Current.enabled = false;
      Application.LoadLevel("builder");
    }
    
    GUILayout.Label("Living People: " + Person.AllPeople.Count);
    GUILayout.Label("Dead People: " + DeadPerson.AllDeadPeople.Count);
  }
}
