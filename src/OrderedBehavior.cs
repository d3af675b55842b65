using System;
using System.Linq;
using System.Reflection;

using UnityEngine;

/// <summary>
/// Base class for behaviors with special, guaranteed and deterministic ordering of their method
/// calls between behaviors.
/// </summary>
[AddComponentMenu("Eventing/Ordered Behavior")]
public class OrderedBehavior : MonoBehaviour
{
	/// <summary>
	/// Static instantiating flag - if we are instantiating an object,
	/// ignore OnEnable and Awake until we are done instantiating.
	/// </summary>
	private static bool _instantiating = false;

	/// <summary>
	/// Our safe non-typed (Type) instance-reflected type of this object.
	/// </summary>
	private Type _type;

	/// <summary>
	/// The Awake method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _awakeDelegates;

	/// <summary>
	/// The OnEnable method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _onEnableDelegates;

	/// <summary>
	/// The Start method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _startDelegates;

	/// <summary>
	/// The Update method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _updateDelegates;

	/// <summary>
	/// The LateUpdate method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _lateUpdateDelegates;

	/// <summary>
	/// The FixedUpdate method call delegates that we expect to be called, for quick lookup.
	/// </summary>
	private OrderedEventCall[] _fixedUpdateDelegates;

	/// <summary>
	/// Set by the controller once it has run this object's Start calls; until then OnEnable queues
	/// them again, since OnDisable withdraws them.
	/// </summary>
	internal bool StartCallsRun;

	/// <summary>
	/// Ordered Awake entry point; subclasses that override it must call base or they lose all
	/// ordered calls.
	/// </summary>
	public virtual void Awake()
	{
		// If the OrderedBehaviorController isn't there yet, then just ignore -- we haven't been assigned our Awake calls.
		if (OrderedBehaviorController.Instance == null || !OrderedBehaviorController.Instance.ReadyForAwake)
		{
			// Before the controller's Start, this returns early; the controller's Start calls
			// Awake again on every ordered behaviour.
			return;
		}
		
		// Get ourselves type
		_type = GetType();

		// Find out what method calls we have
		CreateCallDelegates(OrderedBehaviorController.Instance.AwakeEvents, ref _awakeDelegates);
		// Delegate arrays are built here, so OnEnable before a successful Awake would find them
		// null.
		CreateCallDelegates(OrderedBehaviorController.Instance.OnEnableEvents, ref _onEnableDelegates);
		CreateCallDelegates(OrderedBehaviorController.Instance.StartEvents, ref _startDelegates);
		CreateCallDelegates(OrderedBehaviorController.Instance.UpdateEvents, ref _updateDelegates);
		CreateCallDelegates(OrderedBehaviorController.Instance.LateUpdateEvents, ref _lateUpdateDelegates);
		CreateCallDelegates(OrderedBehaviorController.Instance.FixedUpdateEvents, ref _fixedUpdateDelegates);
		
		// If we are called from the creation of a new object, we will handle our own Awake for now.
		// The newly created object's creator must handle the event calls themselves, as well.

		// If we are in our loading phase, wait for Awake calls until we are loaded, unless we are
		// being created at runtime.
		if (OrderedBehaviorController.Instance.IsLoading)
		{
			// Each delegate goes into the set for its index, so index i runs in stage i for every
			// object.
			for (int i = 0; i < _awakeDelegates.Length; i++)
			{
				if (_awakeDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.RegisterAwakeCall(_awakeDelegates[i], i);
				}
			}
		}

		// Because Unity calls all of these in some order according to when the hierarchy hits us, but
		// not according to our order, handle the case where we are loaded after the Awake calls are
		// called -- though this should never happen
		for (int i = 0; i < _startDelegates.Length; i++)
		{
			if (_startDelegates[i] != null)
			{
				// Start calls are always queued; the controller clears its start sets after
				// running them once.
				OrderedBehaviorController.Instance.RegisterStartCall(_startDelegates[i], i);
			}
		}

		// If we are created at runtime, then start our Awake methods NOW!
		if (!_instantiating && !OrderedBehaviorController.Instance.IsLoading)
		{
			// Go through our Awake calls and call them *in order*
			// Enabled calls when we do an instantiate.  Requery whenever we do an Awake as
			// they might change during an Awake.  Also, if we moved to a new array of
			// delegates, we need to be sure to check that instead of our private one.
			
			foreach (var call in _awakeDelegates.Where(call => call != null))
			{
				// Stage methods run in index order for this object alone; runtime objects are not
				// ordered against others.
				call();
			}
		}
	}

	/// <summary>
	/// Relies on Awake having built the delegate arrays; it has no null checks.
	/// </summary>
	public virtual void OnEnable()
	{
		// If the OrderedBehaviorController isn't there yet, then just ignore -- we haven't been assigned our Awake calls.
		if (OrderedBehaviorController.Instance == null || !OrderedBehaviorController.Instance.ReadyForAwake)
		{
			return;
		}
		
		// If we are in our loading phase, wait for Awake calls until we are loaded, unless we are
		// being created at runtime.
		if (OrderedBehaviorController.Instance.IsLoading)
		{
			for (int i = 0; i < _onEnableDelegates.Length; i++)
			{
				if (_onEnableDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.RegisterOnEnableCall(_onEnableDelegates[i], i);
				}
			}
		}

		// If we are called from the creation of a new object, we will handle our own Awake for now.
		// The newly created object's creator must handle the event calls themselves, as well.

		// Because Unity calls all of these in some order according to when the hierarchy hits us, but
		// not according to our order, handle the case where we are loaded after the Start/Update calls are
		// called -- though this should never happen
		for (int i = 0; !StartCallsRun && i < _startDelegates.Length; i++)
		{
			if (_startDelegates[i] != null)
			{
				OrderedBehaviorController.Instance.RegisterStartCall(_startDelegates[i], i);
			}
		}
		for (int i = 0; i < _updateDelegates.Length; i++)
		{
			if (_updateDelegates[i] != null)
			{
				// Per-frame calls are queued on every enable and removed in OnDisable, so a
				// disabled object stops getting them.
				OrderedBehaviorController.Instance.RegisterUpdateCall(_updateDelegates[i], i);
			}
		}
		for (int i = 0; i < _lateUpdateDelegates.Length; i++)
		{
			if (_lateUpdateDelegates[i] != null)
			{
				OrderedBehaviorController.Instance.RegisterLateUpdateCall(_lateUpdateDelegates[i], i);
			}
		}
		for (int i = 0; i < _fixedUpdateDelegates.Length; i++)
		{
			if (_fixedUpdateDelegates[i] != null)
			{
				OrderedBehaviorController.Instance.RegisterFixedUpdateCall(_fixedUpdateDelegates[i], i);
			}
		}

		// If we are created at runtime, then start our Awake methods NOW!
		if (!_instantiating && !OrderedBehaviorController.Instance.IsLoading)
		{
			// Go through our OnEnable calls and call them *in order*
			// Enabled calls when we do an instantiate.  Requery whenever we do an Awake as
			// they might change during an Awake.  Also, if we moved to a new array of
			// delegates, we need to be sure to check that instead of our private one.
			
			foreach (var call in _onEnableDelegates.Where(call => call != null))
			{
				call();
			}
		}
	}

	/// <summary>
	/// Null checks are needed because OnDisable can run on an object whose early Awake returned
	/// before building arrays.
	/// </summary>
	public virtual void OnDisable()
	{
		// If the OrderedBehaviorController isn't there yet, then just ignore -- we haven't been assigned our Awake calls.
		if (OrderedBehaviorController.Instance == null)
		{
			return;
		}
		
		// If we are in our loading phase, unregister for OnEnable call
		if (OrderedBehaviorController.Instance.IsLoading && _onEnableDelegates != null)
		{
			for (int i = 0; i < _onEnableDelegates.Length; i++)
			{
				if (_onEnableDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.UnregisterOnEnableCall(_onEnableDelegates[i], i);
				}
			}
		}

		// Unregister our Start/Update calls so they are no longer made
		if (_startDelegates != null)
		{
			for (int i = 0; i < _startDelegates.Length; i++)
			{
				if (_startDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.UnregisterStartCall(_startDelegates[i], i);
				}
			}
		}
		if (_updateDelegates != null)
		{
			for (int i = 0; i < _updateDelegates.Length; i++)
			{
				if (_updateDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.UnregisterUpdateCall(_updateDelegates[i], i);
				}
			}
		}
		if (_lateUpdateDelegates != null)
		{
			for (int i = 0; i < _lateUpdateDelegates.Length; i++)
			{
				if (_lateUpdateDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.UnregisterLateUpdateCall(_lateUpdateDelegates[i], i);
				}
			}
		}
		if (_fixedUpdateDelegates != null)
		{
			for (int i = 0; i < _fixedUpdateDelegates.Length; i++)
			{
				if (_fixedUpdateDelegates[i] != null)
				{
					OrderedBehaviorController.Instance.UnregisterFixedUpdateCall(_fixedUpdateDelegates[i], i);
				}
			}
		}
	}

	/// <summary>
	/// Instantiate the specified original, calling calls in order.
	/// </summary>
	/// <param name="original">Original.</param>
	public static OrderedBehavior Instantiate(OrderedBehavior original)
	{
		// This flag stops the clone's own Awake and OnEnable from running stage calls, so
		// AwakeEnableInOrder runs them once in order.
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original) as OrderedBehavior;

		AwakeEnableInOrder(obj);

		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiate the specified original at a position and rotation, calling calls in order.
	/// </summary>
	/// <param name="original">Original.</param>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	public static OrderedBehavior Instantiate(OrderedBehavior original, Vector3 position, Quaternion rotation)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original, position, rotation) as OrderedBehavior;

		AwakeEnableInOrder(obj);

		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiate the specified original with a parent, calling calls in order.
	/// </summary>
	/// <param name="original">Original.</param>
	/// <param name="parent">Parent.</param>
	public static OrderedBehavior Instantiate(OrderedBehavior original, Transform parent, Vector3 position, Quaternion rotation)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original, position, rotation) as OrderedBehavior;
		// The parent is set before the stage calls, so they see the final hierarchy.
		obj.transform.parent = parent;

		AwakeEnableInOrder(obj);

		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiate the specified original with a parent, calling calls in order.
	/// </summary>
	/// <param name="original">Original.</param>
	/// <param name="parent">Parent.</param>
	public static OrderedBehavior Instantiate(OrderedBehavior original, Transform parent)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original) as OrderedBehavior;
		obj.transform.parent = parent;

		AwakeEnableInOrder(obj);

		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiates an ordered behavior directly, without triggering its Awake/OnEnable methods -
	/// this can be used to make a small amount of changes to the object before it gets Awake/OnEnabled,
	/// which can be needed if your object needs info for its initial Awake/OnEnable calls.
	/// Be sure to run AwakeEnableInOrder on the object once you've finished changing the object.
	/// </summary>
	/// <returns>The instantiated behavior.</returns>
	/// <param name="original">Original.</param>
	/// <param name="parent">Parent.</param>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	public static OrderedBehavior InstantiateWithoutAwakeEnable(OrderedBehavior original, Transform parent, Vector3 position, Quaternion rotation)
	{
		// The flag is cleared at once, so the caller must call AwakeEnableInOrder itself.
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original, position, rotation) as OrderedBehavior;
		obj.transform.parent = parent;
		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiates an ordered behavior directly, without triggering its Awake/OnEnable methods -
	/// this can be used to make a small amount of changes to the object before it gets Awake/OnEnabled,
	/// which can be needed if your object needs info for its initial Awake/OnEnable calls.
	/// Be sure to run AwakeEnableInOrder on the object once you've finished changing the object.
	/// </summary>
	/// <returns>The instantiated behavior.</returns>
	/// <param name="original">Original.</param>
	/// <param name="parent">Parent.</param>
	public static OrderedBehavior InstantiateWithoutAwakeEnable(OrderedBehavior original, Transform parent)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original) as OrderedBehavior;
		obj.transform.parent = parent;
		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiates an ordered behavior directly, without triggering its Awake/OnEnable methods -
	/// this can be used to make a small amount of changes to the object before it gets Awake/OnEnabled,
	/// which can be needed if your object needs info for its initial Awake/OnEnable calls.
	/// Be sure to run AwakeEnableInOrder on the object once you've finished changing the object.
	/// </summary>
	/// <returns>The instantiated behavior.</returns>
	/// <param name="original">Original.</param>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	public static OrderedBehavior InstantiateWithoutAwakeEnable(OrderedBehavior original, Vector3 position, Quaternion rotation)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original, position, rotation) as OrderedBehavior;
		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Instantiates an ordered behavior directly, without triggering its Awake/OnEnable methods -
	/// this can be used to make a small amount of changes to the object before it gets Awake/OnEnabled,
	/// which can be needed if your object needs info for its initial Awake/OnEnable calls.
	/// Be sure to run AwakeEnableInOrder on the object once you've finished changing the object.
	/// </summary>
	/// <returns>The instantiated behavior.</returns>
	/// <param name="original">Original.</param>
	public static OrderedBehavior InstantiateWithoutAwakeEnable(OrderedBehavior original)
	{
		_instantiating = true;
		OrderedBehavior obj = UnityEngine.Object.Instantiate(original) as OrderedBehavior;
		_instantiating = false;

		return obj;
	}

	/// <summary>
	/// Awakes the enable in order for the specified object.
	/// </summary>
	/// <param name="obj">Object.</param>
	public static void AwakeEnableInOrder(OrderedBehavior obj)
	{
		// If we are loading, wait for the OrderedBehaviorController's call
		if (!OrderedBehaviorController.Instance.IsLoading)
		{
			// All Awake stages for the whole hierarchy run before any OnEnable stage;
			// BroadcastMessage also reaches children that are not ordered behaviours.
			foreach (var call in OrderedBehaviorController.Instance.AwakeEvents)
			{
				obj.BroadcastMessage(call, SendMessageOptions.DontRequireReceiver);
			}

			foreach (var call in OrderedBehaviorController.Instance.OnEnableEvents)
			{
				obj.BroadcastMessage(call, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void CreateCallDelegates(string[] events, ref OrderedEventCall[] delegates)
	{
		// The array matches the event list in length; null entries mark stages this type does not
		// define.
		delegates = new OrderedEventCall[events.Length];

		for (int i = 0; i < events.Length; i++)
		{
			string methodName = events[i];
			delegates[i] = GetCallDelegate(methodName);
		}
	}

	/// <summary>
	/// Gets the call delegate for a method with a specific name.  Does not work on
	/// overloaded methods.
	/// </summary>
	/// <returns>The call delegate.</returns>
	private OrderedEventCall GetCallDelegate(string methodName)
	{
		// GetMethod finds public methods only, and throws if the name is overloaded.
		MethodInfo method = _type.GetMethod(methodName);

		if (method == null)
		{
			return null;
		}
		// The method must take no arguments and return void to fit OrderedEventCall.
		return (OrderedEventCall)System.Delegate.CreateDelegate(typeof(OrderedEventCall), this, method);
	}
}
