/*
 * Manages one ship as a whole. It keeps a static list of live ships, saves and loads the ship's
 * part layout and crew positions as tree data, and converts between grid cells and ship, world and
 * screen points. It also rebuilds the rigidbody and splits parts that are no longer connected into
 * new ships. The signal methods only set flags, and HandleShipChanges acts on those flags from
 * FixedUpdate0 and LateUpdate0. For a split, the owner allocates a view ID for each new ship and
 * sends it to peers with EnqueueNvidRPC before sending SplitNonContiguousPartsRPC. Peers take
 * those IDs off a queue in the same order, so every side must create the new ships in the same
 * sequence.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling;
using Halfling.TreeData;
using Halfling.Serialization;

/// <summary>
/// The required NetworkView is used for the ownership checks (isMine) and for every RPC sent or
/// received here.
/// </summary>
[AddComponentMenu("Ship/Ship Manager")]
[RequireComponent(typeof(NetworkView))]
public class ShipManager : ShipComponent {
	
	/// <summary>
	/// Parts, Colliders and People are used without null checks throughout this class.
	/// </summary>
	[NonSerialized]
	public PartManager Parts;
	
	[NonSerialized]
	public ColliderManager Colliders;
	
	[NonSerialized]
	public PeopleManager People;
	
	/// <summary>
	/// When null, a split starts its connectivity search from the first part instead of the bridge.
	/// </summary>
	[NonSerialized]
	public Bridge Bridge = null;
	
	[NonSerialized]
	public PlayerInput PlayerInput;
	
	/// <summary>
	/// Holds the last path given to SaveToFile or LoadFromFile; LoadFromString leaves it unchanged.
	/// </summary>
	[NonSerialized]
	public string Filepath;
	
	/// <summary>
	/// Compared with the local player's allegiance and other ships' allegiance, and copied to ships
	/// split off from this one.
	/// </summary>
	[NonSerialized]
	public int Allegiance;
	
	/// <summary>
	/// Set by the signal methods and DestroyRigidbody, and cleared only once AddRigidbody finishes.
	/// </summary>
	private bool _resetRigidbody = false;
	private bool _splitNonContiguous = false;

	/// <summary>
	/// Both drag values are applied again each time the rigidbody is rebuilt.
	/// </summary>
	public float RigidbodyDrag = 0.05f;
	public float RigidbodyAngularDrag = 0.05f;

	/// <summary>
	/// Carries velocity across a rigidbody rebuild and into ships split off from this one.
	/// </summary>
	private Vector3 _oldVelocity = Vector3.zero;
	private Vector3 _oldAngVelocity = Vector3.zero;

	/// <summary>
	/// One record per part under "Parts"; on load, PrefabName is matched against the names in
	/// Constants.Global.Parts.
	/// </summary>
	[AutoSerializable]
	public struct SerializedPartData {
		[Serial]
		public readonly int Column;
		
		[Serial]
		public readonly int Row;
		
		[Serial]
		public readonly int Rotation;
		
		[Serial]
		public readonly string PrefabName;
		
		public SerializedPartData(int col, int row, int rot, string prefabName) {
			this.Column = col;
			this.Row = row;
			this.Rotation = rot;
			this.PrefabName = prefabName;
		}
		
		public SerializedPartData(ShipPart part) {
			this.Column = part.Column;
			this.Row = part.Row;
			this.Rotation = part.Rotation;
			this.PrefabName = part.OriginalPrefab.name;
		}
	}

	/// <summary>
	/// Stores only the cell of the part a person stands on; loading spawns one person on that part
	/// per record.
	/// </summary>
	[AutoSerializable]
	public struct SerializedPersonData {
		[Serial]
		public readonly int PartColumn;
		
		[Serial]
		public readonly int PartRow;
		
		public SerializedPersonData(int partColumn, int partRow) {
			this.PartColumn = partColumn;
			this.PartRow = partRow;
		}

		public SerializedPersonData(ShipPart part) {
			this.PartColumn = part.Column;
			this.PartRow = part.Row;
		}
	}

	/// <summary>
	/// Ships add themselves in OnEnable0 and remove themselves in OnDisable; AllShips gives callers
	/// a read-only view.
	/// </summary>
	private static readonly List<ShipManager> _allShips = new List<ShipManager>();
	public static ReadOnlyCollection<ShipManager> AllShips {
		get {
			return _allShips.AsReadOnly();
		}
	}
	
	/// <summary>
	/// A ship with no parts counts as gone.
	/// </summary>
	public bool Exists {
		get {
			return (Parts.Count > 0);
		}
	}

	public bool IsLocalEnemy {
		get {
			return (Allegiance != GameLogic.Current.LocalAllegiance);
		}
	}
	
	/// <summary>
	/// GetComponentsInChildren also returns this component, so the manager sets its own Ship field
	/// too.
	/// </summary>
	public void OnEnable0() {
		_allShips.Add(this);

		foreach (ShipComponent child in GetComponentsInChildren<ShipComponent>()) {
			child.Ship = this;
		}
	}
	
	public override void OnDisable() {
		base.OnDisable();

		_allShips.Remove(this);
	}

	/// <summary>
	/// Both update hooks apply pending changes, so a flag set after the physics step is still
	/// handled before the frame ends.
	/// </summary>
	public void FixedUpdate0() {
		HandleShipChanges();
	}

	public void LateUpdate0() {
		HandleShipChanges();
	}
	
	/// <summary>
	/// Passes the first contact through the same damage path as an ongoing contact.
	/// </summary>
	public void OnCollisionEnter(Collision c) {
		OnCollisionStay(c);
	}
	
	public void OnCollisionStay(Collision c) {
	
		// Only the owning peer turns collisions into part damage.
		if (!networkView.isMine) {
			return;
		}
		
		// The other body's mass is needed below, so contacts without a rigidbody are skipped.
		if (c.contacts.Length == 0 || c.rigidbody == null) {
			return;
		}
		
		int layer = c.gameObject.layer;
		// Only layer 12 or the allegiance layers count as hits; contacts with anything else are
		// ignored here.
		if (layer != 12 && (1 << layer & Layers.AllAllegiancesMask) == 0) {
			return;
		}
		
		// Only the first contact point picks the part that takes the hit.
		CombinedPartCollider cpc = c.contacts[0].thisCollider.GetComponent<CombinedPartCollider>();
		
		if (cpc != null) {
			
			ColRow cr = cpc.GetContactColRow(c.contacts[0].point);
			
			ShipPart part = Parts.GetPartAt(cr);
			
			if (part != null) {
				// Both masses are split across the contacts, e.g. masses 10 and 4 with 2 contacts
				// pass 5 and 2.
				part.OnCollision(this.rigidbody.mass/c.contacts.Length, c.rigidbody.mass/c.contacts.Length, c.impactForceSum);
			}
		}
	}
	
	public void SaveToFile(string filepath) {
		
		Filepath = filepath;
		
		TreeFile file = new TreeFile();
		
		List<SerializedPartData> partDataList = new List<SerializedPartData>(Parts.Count);
		
		foreach (ShipPart part in Parts) {
			partDataList.Add(new SerializedPartData(part));
		}
		
		Serializer.Default.TreeSerialize(file, "Parts", partDataList);
		
		List<SerializedPersonData> personDataList = new List<SerializedPersonData>(People.Count);
		
		foreach (var person in People) {
			// Each person is saved by the part they are on at save time.
			personDataList.Add(new SerializedPersonData(person.GetCurrentPart()));
		}
		
		Serializer.Default.TreeSerialize(file, "People", personDataList);
		
		file.Format(Formatters.Normal);
		
		file.SaveAs(filepath);
	}

	public void LoadFromFile(string filepath) {
		
		Filepath = filepath;
		
		TreeFile file = new TreeFile(filepath);
		
		LoadFromTreeData(file);
	}

	public void LoadFromString(string str) {
		
		// ASCII encoding turns any non-ASCII character into '?' before parsing.
		var bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(str);
		
		var stream = new System.IO.MemoryStream(bytes);
		
		var streamReader = new System.IO.StreamReader(stream);
		
		var file = new TreeFile(streamReader);
		
		LoadFromTreeData(file);
	}
	
	/// <summary>
	/// Parts are loaded before people, because people are placed by looking up parts. Unknown
	/// prefab names are logged and skipped, and existing parts are not cleared first.
	/// </summary>
	public void LoadFromTreeData(INode node) {
		
		List<SerializedPartData> partDataList = Serializer.Default.TreeDeserialize<List<SerializedPartData>>(node, "Parts");
		
		foreach (SerializedPartData spd in partDataList) {
			
			// Copies the loop variable into a local that the lambda captures.
			var spd2 = spd;
			var part = Constants.Global.Parts.FirstOrDefault(p => p.name == spd2.PrefabName);
			
			if (part != null) {
				Parts.InstantiatePart(part, spd.Column, spd.Row, spd.Rotation);
			}
			else {
				Debug.Log("Tried loading part '" + spd.PrefabName + "' but there is no such part.");
			}
		}
		
		// The "People" section is optional.
		if (node.ValidatePath("People")) {
			List<SerializedPersonData> personDataList = Serializer.Default.TreeDeserialize<List<SerializedPersonData>>(node, "People");
			
			foreach (SerializedPersonData spd in personDataList) {
				
				var part = Parts.GetPartAt(spd.PartColumn, spd.PartRow);
				
				if (part != null) {
					part.SpawnOnePerson();
				} else {
					Debug.Log("Tried spawning person at at (" + spd.PartColumn + "," + spd.PartRow + ") but there is no part there.");
				}
			}
		}
	}
	
	/// <summary>
	/// The rebuild is deferred to the next HandleShipChanges call.
	/// </summary>
	public void SignalResetRigidbody() {
		_resetRigidbody = true;
	}
	
	public void SignalSplitNonContiguousParts() {
		
		// only take this action if we own the ship
		if (!networkView.isMine) {
			return;
		}
		
		_splitNonContiguous = true;
	}
	
	public void UpdateAllegianceColors() {
		foreach (var child in GetComponentsInChildren<AllegianceRecolorize>()) {
			child.UpdateAllegianceColor();
		}
	}

	/// <summary>
	/// The offset makes the int cast round down for negative points: x = -0.5 becomes 9999.5, then
	/// 9999, then -1, while a plain cast would give 0. This holds for points above -10000.
	/// </summary>
	public ColRow ColRowAtShipPoint(Vector2 shipPoint) {
		shipPoint += new Vector2(10000, 10000);
		return new ColRow(
			(int) shipPoint.x - 10000,
			(int) shipPoint.y - 10000
		);
	}

	public ColRow ColRowAtWorldPoint(Vector2 worldPoint) {
		// The Vector2 goes in with z = 0, and the z of the result is dropped when it is passed on.
		var shipPoint = transform.InverseTransformPoint(worldPoint);
		return ColRowAtShipPoint(shipPoint);
	}
	
	public ColRow ColRowAtScreenPoint(Vector2 screenPoint) {
		var point = Camera.main.ScreenToWorldPoint(screenPoint);
		return ColRowAtWorldPoint(point);
	}

	public Vector3 ShipPointAtColRow(ColRow cr) {
		// Gives the cell centre, e.g. (2,3) maps to (2.5, 3.5, 0), which ColRowAtShipPoint maps
		// back to (2,3).
		return new Vector3(cr.Column + 0.5f, cr.Row + 0.5f);
	}
	
	public Vector3 WorldPointAtColRow(ColRow cr) {
		return transform.TransformPoint(ShipPointAtColRow(cr));
	}

	public Vector3 ScreenPointAtColRow(ColRow cr) {
		return Camera.main.WorldToScreenPoint(WorldPointAtColRow(cr));
	}

	public bool IsEnemyOf(ShipManager ship) {
		// Is the other ship empty or does it have the opposite allegiance
		return (ship == null || ship.Allegiance != Allegiance);
	}
	
	/// <summary>
	/// View IDs received from the owner, used first-in first-out by GetNewNvid on peers.
	/// </summary>
	private readonly Queue<NetworkViewID> _nvidQueue = new Queue<NetworkViewID>();
	
	void HandleShipChanges() {
		
		// Reset rigidbody if a reset was signalled
		if (_resetRigidbody && GameLogic.Current != null) {
			ResetRigidbody();
		}
		
		// Split off any parts that are separated
		if (_splitNonContiguous) {
			SplitNonContiguousParts(this);
		}
	}
	
	void ResetRigidbody() {
		DestroyRigidbody();
		AddRigidbody();
	}
	
	void DestroyRigidbody() {
		
		// Save the old velocity before we destroy
		if (rigidbody) {
			_oldVelocity = rigidbody.velocity;
			_oldAngVelocity = rigidbody.angularVelocity;
			// Unity allows one Rigidbody per GameObject and Destroy is deferred, so an immediate
			// destroy lets AddRigidbody add a new body in the same call.
			DestroyImmediate(rigidbody);
		}
		
		_resetRigidbody = true;
	}
	
	void AddRigidbody() {
		
		Colliders.ProcessNewColRows();
		
		gameObject.AddComponent<Rigidbody>();
		rigidbody.drag = RigidbodyDrag;
		rigidbody.angularDrag = RigidbodyAngularDrag;
		rigidbody.useGravity = false;
		rigidbody.isKinematic = false;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		rigidbody.freezeRotation = false;
		rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
		
		rigidbody.velocity = _oldVelocity;
		rigidbody.angularVelocity = _oldAngVelocity;
		
		// Keeps the mass positive even when the parts weigh nothing.
		rigidbody.mass = Mathf.Max(Parts.GetTotalMass(), 1e-07f);
		
		// Keeps the ship in the XY plane, turning only about Z.
		rigidbody.constraints = 
			RigidbodyConstraints.FreezePositionZ |
			RigidbodyConstraints.FreezeRotationX | 
			RigidbodyConstraints.FreezeRotationY;

		_resetRigidbody = false;
	}
	
	// Splits ships into multiple separate ships if there is separation
	void SplitNonContiguousParts(ShipManager topLevelShip) {
		
		// Skip a potentially costly call
		if (Parts.Count == 0) {
			return;
		}
		
		// Get the starting point for the BFS
		ShipPart startPart;

		// Starting from the bridge keeps the bridge with this ship.
		if (Bridge != null) {
			startPart = Bridge.GetComponent<ShipPart>();
		}
		else {
			startPart = Parts.First();
		}
		
		// Have the parts mark which parts are contiguous
		HashSet<ShipPart> set = new HashSet<ShipPart>();
		startPart.MarkContiguousParts(set);
		
		// Determine which parts were not marked                                        
		List<ShipPart> remainingParts = new List<ShipPart>();
		Parts.GetPartsNotInSet(set, remainingParts);
		
		// If parts were left, create a new ship
		if (remainingParts.Count > 0) {
			
			// Create a new ship
			ShipManager newShip = (ShipManager) OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab, transform.position, transform.rotation);
			
			// Assign it an NVID and allegiance
			newShip.networkView.viewID = topLevelShip.GetNewNvid();
			newShip.Allegiance = topLevelShip.Allegiance;
			
			// Copy over velocity
			newShip._oldVelocity = (rigidbody != null ? rigidbody.velocity : _oldVelocity);
			newShip._oldAngVelocity = (rigidbody != null ? rigidbody.angularVelocity : _oldAngVelocity);
			
			// For each part...
			foreach (var part in remainingParts) {

				// Move children to the new manager
				foreach (var person in new List<Person>(part.CurrentPeople)) {
					People.RemovePerson(person);
					person.transform.parent = newShip.People.transform;
					newShip.People.AddPerson(person);
				}
					
				// Move part to the new manager
				Parts.RemovePart(part);
				part.transform.parent = newShip.Parts.transform;
				newShip.Parts.AddPart(part);
			}
			
			// Get that ship to split any of ITS parts off too
			newShip.SplitNonContiguousParts(topLevelShip);
			
			// Update rigidbodies
			newShip.SignalResetRigidbody();
			this.SignalResetRigidbody();
			
			// Tell all peers to split the ship off
			if (topLevelShip == this && networkView.isMine) {
				networkView.RPC("SplitNonContiguousPartsRPC", RPCMode.Others);
			}
		}
		
		// Do not split again on the next frame
		_splitNonContiguous = false;

		// Leftover IDs mean the owner allocated more IDs than this peer used.
		if (_nvidQueue.Count > 0) {
			Debug.LogWarning("NVID queue has items in it: " + _nvidQueue.Count);
		}
	}
	
	NetworkViewID GetNewNvid() {
		
		if (networkView.isMine) {
			var nvid = Network.AllocateViewID();
			networkView.RPC("EnqueueNvidRPC", RPCMode.Others, nvid);
			return nvid;
		}
		else {
			// Dequeue throws if the owner's IDs have not arrived.
			return _nvidQueue.Dequeue();
		}
	}
	
	[RPC] void OnPartDamageRPC(int partCol, int partRow, int operationalDamage, int structuralDamage) {
		var part = Parts.GetPartAt(partCol, partRow);
		
		// A damage or repair message for an empty cell is ignored.
		if (part != null) {
			part.OnDamage(operationalDamage, structuralDamage);
		}
	}
	
	[RPC] void OnPartRepairRPC(int partCol, int partRow) {
		var part = Parts.GetPartAt(partCol, partRow);
		
		if (part != null) {
			part.OnRepair();
		}
	}
	
	[RPC] void SplitNonContiguousPartsRPC() {
		// On a peer, isMine is false, so IDs come from the queue and the RPC is not sent again.
		SplitNonContiguousParts(this);
	}
	
	[RPC] void EnqueueNvidRPC(NetworkViewID nvid) {
		_nvidQueue.Enqueue(nvid);
	}
}
