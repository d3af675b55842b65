/*
 * Keeps a ship's crew in a list plus a multi-map from grid cell to people, and the two must stay
 * in step: AddPerson and RemovePerson update both, and a person who changes cell is re-filed
 * through UpdatePersonColRow. UpdatePeople shuffles the list and updates everyone, and
 * LateUpdatePeople runs the late pass. The first enabled manager registers itself as the ship's
 * People.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Halfling.Collections;

[AddComponentMenu("People/People Manager")]
public class PeopleManager : ShipComponent, IEnumerable<Person> {
	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	private readonly List<Person> _people = new List<Person>();
	private readonly MultiDictionary<ColRow, Person> _peopleMap =
		new MultiDictionary<ColRow, Person>(false);

	public int Count { get { return _people.Count; } }
	public System.Collections.ObjectModel.ReadOnlyCollection<Person> AllPeople { get {
		return _people.AsReadOnly();
	} }

	public void OnEnable1() {
		if (Ship.People == null) {
			Ship.People = this;
		}
	}

	public override void OnDisable() {
		base.OnDisable();
		if (Ship.People == this) {
			Ship.People = null;
		}
	}

	public void UpdatePeople() {
		// Swaps each slot with a random slot anywhere in the list, so the update order changes on
		// every call.
		for (int i = 0; i < _people.Count; ++i) {
			var j = UnityEngine.Random.Range(0, _people.Count);
			var person = _people[j];
			_people[j] = _people[i];
			_people[i] = person;
		}
		// Iterates a copy so a person can be added or removed during an update without breaking
		// the loop.
		foreach (var i in new List<Person>(_people)) {
			i.UpdatePerson();
		}
	}

	public void LateUpdatePeople() {
		foreach (var i in new List<Person>(_people)) {
			i.LateUpdatePerson();
		}
	}

	public void InstantiatePerson(Person prefab, Vector2 pos) {
		// Created without awake or enable so every child component gets Ship first; z comes from
		// the prefab, so pos sets only the in-plane position.
		var newPerson = (Person)OrderedBehavior.InstantiateWithoutAwakeEnable(
			prefab, transform);
		foreach (var i in newPerson.GetComponentsInChildren<ShipComponent>()) {
			i.Ship = Ship;
		}
		newPerson.transform.localPosition = new Vector3(
			pos.x, pos.y, prefab.transform.localPosition.z);
		OrderedBehavior.AwakeEnableInOrder(newPerson);
	}

	public void AddPerson(Person person) {
		if (person == null) {
			throw new ArgumentNullException("person");
		}
		if (_people.Contains(person)) {
			throw new InvalidOperationException(
				"PeopleManager already contains person " + person.name + ".");
		}
		_people.Add(person);
		_peopleMap.Add(person.CurrentColRow, person);
		foreach (var i in person.GetComponentsInChildren<ShipComponent>()) {
			i.Ship = Ship;
		}
	}

	public void RemovePerson(Person person) {
		if (person == null) {
			throw new ArgumentNullException("person");
		}
		if (!_people.Contains(person)) {
			throw new InvalidOperationException(
				"PeopleManager does not contain person " + person.name + ".");
		}
		person.ResetPath();
		_people.Remove(person);
		// Removes under CurrentColRow, so the map must already hold the person under that cell.
		_peopleMap.Remove(person.CurrentColRow, person);
	}

	/// <summary>
	/// oldColRow must be the cell the person was filed under, or the old map entry stays behind.
	/// </summary>
	public void UpdatePersonColRow(Person person, ColRow oldColRow) {
		_peopleMap.Remove(oldColRow, person);
		_peopleMap.Add(person.CurrentColRow, person);
	}

	public IEnumerable<Person> GetPeopleAt(ColRow cr) {
		foreach (var i in _peopleMap[cr]) {
			yield return i;
		}
	}

	public IEnumerable<Person> GetPeopleAt(int column, int row) {
		return GetPeopleAt(new ColRow(column, row));
	}

	public IEnumerator<Person> GetEnumerator() {
		return _people.GetEnumerator();
	}
}
