using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Halfling
{
    /// <summary>
    /// A weighted list
    /// </summary>
    public class RouletteWheel<T> : Collections.CollectionBase<WeightedObject<T>>
    {
        /// <summary>
        /// Holds only entries added through the collection's own members, so each weight is already
        /// validated by WeightedObject.
        /// </summary>
        private readonly List<WeightedObject<T>> _objects;
        /// <summary>
        /// The running sum of all weights. It is kept in step with _objects by Add, Remove and
        /// Clear, and it sets the upper bound of each pick.
        /// </summary>
        private double _totalWeight;

        public RouletteWheel()
        {
            _objects = new List<WeightedObject<T>>();
        }

        /// <summary>
        /// Entries are copied as given, so zero-weight entries are kept here, unlike with Add. A
        /// null argument throws before any state is set.
        /// </summary>
        public RouletteWheel(IEnumerable<WeightedObject<T>> objects)
        {
            if (objects == null)
                throw new ArgumentNullException("objects");
            _objects = new List<WeightedObject<T>>(objects);
            foreach (WeightedObject<T> obj in _objects)
                _totalWeight += obj.Weight;
        }

        public override int Count
        {
            get { return _objects.Count; }
        }

        /// <summary>
        /// Choose an object at random out of the list
        /// </summary>
        public WeightedObject<T> PickRandom()
        {
            // An empty wheel has a total of zero, so there is nothing to land on.
            if (_objects.Count == 0)
                throw new InvalidOperationException("The specified RouletteWheel is empty.");

            // pick a lucky number
            double n = UnityEngine.Random.Range(0f, (float)_totalWeight);

            // This walks the cumulative weights. With weights 1 and 3 (total 4), n = 2.5 fails the
            // first test, drops to 1.5 and returns the second entry.
            for (int i = 0; i < _objects.Count; i++)
            {
                // Using <= means a draw that lands exactly on a boundary goes to the earlier
                // entry.
                if (n <= _objects[i].Weight)
                {
                    return _objects[i];
                }
                n -= _objects[i].Weight;
            }

            // This is reached only if n is left above every remaining weight.
            throw new Exception("Internal error: chance not found.");
        }

        public override IEnumerator<WeightedObject<T>> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        /// <summary>
        /// Add an object to the list
        /// </summary>
        public override void Add(WeightedObject<T> obj)
        {
            // Entries with zero weight are silently dropped, so they never take up a slot or
            // change Count.
            if (obj.Weight > 0.00)
            {
                _totalWeight += obj.Weight;
                _objects.Add(obj);
            }
        }

        /// <summary>
        /// Add an object to the list
        /// </summary>
        public void Add(T obj, double weight)
        {
            Add(new WeightedObject<T>(obj, weight));
        }

        /// <summary>
        /// Clear the list
        /// </summary>
        public override void Clear()
        {
            _objects.Clear();
            _totalWeight = 0.0;
        }

        /// <summary>
        /// Determine whether the list contains a specific object
        /// </summary>
        public bool Contains(T obj, double weight)
        {
            return Contains(new WeightedObject<T>(obj, weight));
        }

        /// <summary>
        /// Remove an object from the list if it exists
        /// </summary>
        public override bool Remove(WeightedObject<T> obj)
        {
            // Matching uses the struct's default equality, so both the object and the weight must
            // match.
            if (_objects.Remove(obj))
            {
                // This keeps the total in step with the list.
                _totalWeight -= obj.Weight;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove an object from the list if it exists
        /// </summary>
        public bool Remove(T obj, double weight)
        {
            return Remove(new WeightedObject<T>(obj, weight));
        }

    }
    /// <summary>
    /// An immutable pair of an item and its weight. Negative weights are rejected on construction.
    /// </summary>
    public struct WeightedObject<T>
    {
        public readonly T Object;
        public readonly double Weight;

        public WeightedObject(T obj, double weight)
        {
            if (weight < 0.0)
                throw new ArgumentException("The weight of a WeightedObject may not be negative.");
            Object = obj;
            Weight = weight;
        }
    }

}
