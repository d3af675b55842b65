using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Controller that ensures the exact ordering of our ordered Awake/OnEnable method calls.
/// </summary>
[AddComponentMenu("Eventing/Ordered Behavior Controller")]
public class OrderedBehaviorController : MonoBehaviour
{
	private struct RegisteredCall
	{
		/// <summary>
		/// The set the change applies to, fixed at queue time.
		/// </summary>
		public readonly HashSet<OrderedEventCallWrapper> CallSet;
		public readonly OrderedEventCallWrapper CallWrapper;
		public readonly bool Remove;

		public RegisteredCall(HashSet<OrderedEventCallWrapper> callSet, OrderedEventCall call, bool remove)
		{
			CallSet = callSet;
			// A new wrapper is made per request; set removal works because equality compares only
			// the delegate.
			CallWrapper = new OrderedEventCallWrapper(call);
			Remove = remove;
		}
	}

	/// <summary>
	/// Wrapper for an OrderedEventCall to store the calling object (so we can remove them when they are destroyed) and its method name.
	/// </summary>
	private class OrderedEventCallWrapper
	{
		public readonly OrderedEventCall Call;
		public readonly OrderedBehavior Target;
		public readonly string MethodNameForProfiler;

		public OrderedEventCallWrapper(OrderedEventCall call)
		{
			Call = call;
			Target = (OrderedBehavior)call.Target;
			// Built in the constructor and never read in this file.
			MethodNameForProfiler = call.Method.DeclaringType + "." + call.Method.Name;
		}

		public override bool Equals(object obj)
		{
			var other = obj as OrderedEventCallWrapper;
			// Delegates compare by target and method, so registering the same object and method
			// twice keeps a single entry.
			return other != null && Equals(Call, other.Call);
		}

		public override int GetHashCode()
		{
			return Call != null ? Call.GetHashCode() : 0;
		}
	}

	/// <summary>
	/// Awake methods, in order from lowest to highest, to call every time we load a scene.
	/// </summary>
	public string[] AwakeEvents = new []{ "Awake0", "Awake1", "Awake2" };

	/// <summary>
	/// OnEnable methods, in order from lowest to highest, to call every time we load a scene.
	/// </summary>
	public string[] OnEnableEvents = new []{ "OnEnable0", "OnEnable1", "OnEnable2" };

	/// <summary>
	/// Start methods, in order from lowest to highest, to call every time a scene is changed.
	/// </summary>
	public string[] StartEvents = new []{ "Start0", "Start1", "Start2" };

	/// <summary>
	/// Update methods, in order from lowest to highest, to call every time we render a frame.
	/// </summary>
	public string[] UpdateEvents = new []{ "Update0", "Update1", "Update2" };

	/// <summary>
	/// LateUpdate methods, in order from lowest to highest, to call every time we render a frame.
	/// </summary>
	public string[] LateUpdateEvents = new []{ "LateUpdate0", "LateUpdate1", "LateUpdate2" };

	/// <summary>
	/// FixedUpdate methods, in order from lowest to highest, to call every time we do a physics step.
	/// </summary>
	public string[] FixedUpdateEvents = new []{ "FixedUpdate0", "FixedUpdate1", "FixedUpdate2" };

	/// <summary>
	/// Private array of hashsets to store registered calls for Awake.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _awakeCalls;

	/// <summary>
	/// Private array of hashsets to store registered calls for OnEnable.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _onEnableCalls;

	/// <summary>
	/// Private array of hashsets to store registered calls for Start.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _startCalls;

	/// <summary>
	/// Private array of hashsets to store registered calls for Update.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _updateCalls;

	/// <summary>
	/// Private array of hashsets to store registered calls for LateUpdate.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _lateUpdateCalls;

	/// <summary>
	/// Private array of hashsets to store registered calls for FixedUpdate.
	/// </summary>
	private HashSet<OrderedEventCallWrapper>[] _fixedUpdateCalls;

	/// <summary>
	/// Private loading (splash screen) flag.  If we are loading,
	/// we will not process Awake() and OnEnable() calls - we will
	/// wait until we are loaded by this controller, which ensures that
	/// our Awake() and OnEnable() calls are in order.
	/// </summary>
	private bool _isLoading = true;
	
	/// <summary>
	/// Private new registered calls list.  Instead of modifying the hashsets each time the run loop is run, we need
	/// to queue these changes up and then process them all at once when we are not managing hashsets.
	/// </summary>
	private readonly List<RegisteredCall> _newRegisteredCalls = new List<RegisteredCall>();

	/// <summary>
	/// Private has been called this frame flag.  Start() is only called once per object, which means
	/// that we have to call Start calls before our frames as they arrive, instead of after them as they finish.
	/// </summary>
	private bool _calledStartThisFrame;

	/// <summary>
	/// Gets a value indicating whether this <see cref="OrderedBehaviorController"/> is loading (show splash screen).
	/// </summary>
	/// <value><c>true</c> if loading; otherwise, <c>false</c>.</value>
	public bool IsLoading
	{
		get { return _isLoading; }
	}

	/// <summary>
	/// Gets a value indicating whether it is ready for objects to start registering Awake calls.
	/// </summary>
	/// <value><c>true</c> if ready for Awake calls; otherwise, <c>false</c>.</value>
	public bool ReadyForAwake
	{
		get;
		private set;
	}

	/// <summary>
	/// Ond enable makes sure we have a proper instance global
	/// </summary>
	public void OnEnable()
	{
		try
		{
			// The first controller enabled wins; others do not replace it.
			if (Instance == null)
				Instance = this;
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Ond disable clears the instance.
	/// </summary>
	public void OnDisable()
	{
		try
		{
			if (Instance == this)
				Instance = null;
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Static, single global instance of the ordered behavior controller.
	/// </summary>
	/// <value>The instance.</value>
	public static OrderedBehaviorController Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// Is called each time we load a new scene.  Finds all OrderedBehaviors and handles their Awake/OnEnable calls
	/// all at once.
	/// </summary>
	public void Start()
	{
		// Set before the scan so the explicit Awake calls below do the setup and do not return
		// early.
		ReadyForAwake = true;

		// First, call all Awake()s on all ordered behaviors.  Some of them may be disabled, so
		// this initial Awake() must override that.
		foreach (OrderedBehavior obj in FindObjectsOfType(typeof(OrderedBehavior)))
		{
			// Disabled behaviours still get Awake; only enabled ones get OnEnable, as in Unity.
			obj.Awake();

			if (obj.enabled)
			{
				obj.OnEnable();
			}
		}

		// Calls queued by the scan go into the sets before running; without this the sets are
		// empty.
		ProcessNewRegisteredCalls();

		// Then go through all of our awake calls in order and call them.
		CallInOrder(_awakeCalls, true);

		// Then go through all of our onenable calls in order and call them.
		CallInOrder(_onEnableCalls, true, true);

		// After this, Awake and OnEnable on new objects run their stage calls at once.
		_isLoading = false;

		// Hack for startup (we are never loading at startup) - actually call them now
		if (!_calledStartThisFrame)
		{
			// Start must run once before the first Update or FixedUpdate, whichever comes first;
			// the flag stops a second run.
			ProcessNewRegisteredCalls();
			CallInOrder(_startCalls, true, true, true);
			_calledStartThisFrame = true;
		}
	}

	/// <summary>
	/// Is called once per physics step.  We call each and every FixedUpdate in an ordered way.
	/// </summary>
	public void FixedUpdate()
	{
		// Hack for startup (we are never loading for the first FixedUpdate) - actually call them now
		if (!_calledStartThisFrame)
		{
			ProcessNewRegisteredCalls();
			CallInOrder(_startCalls, true, true, true);
			_calledStartThisFrame = true;
		}

		// Per-frame sets are not cleared, so entries stay until an unregister is processed.
		CallInOrder(_fixedUpdateCalls, false, true);
	}

	/// <summary>
	/// Is called each time we render a frame.  We call each and every Update in an ordered way.
	/// </summary>
	public void Update()
	{
		// Hack for startup (we are never loading between when we have our first Update and when we get our first Start)
		// - actually call them now
		if (!_calledStartThisFrame)
		{
			ProcessNewRegisteredCalls();
			CallInOrder(_startCalls, true, true, true);
			_calledStartThisFrame = true;
		}

		CallInOrder(_updateCalls, false, true);
	}

	/// <summary>
	/// Is called each time we finish rendering a frame.  We call each and every LateUpdate in an ordered way.
	/// </summary>
	public void LateUpdate()
	{
		CallInOrder(_lateUpdateCalls, false, true);
		// Resetting here means any Start calls queued during this frame run before the next
		// FixedUpdate or Update.
		_calledStartThisFrame = false;
	}

	/// <summary>
	/// Registers an Awake event call - the object must be active and unloaded to have this be called in an ordered way.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterAwakeCall(OrderedEventCall call, int index)
	{
		// The set array is made lazily with one slot per event name; index must be below that
		// count.
		RegisterCall(ref _awakeCalls, AwakeEvents.Length, call, index);
	}

	/// <summary>
	/// Registers an OnEnable event call - the object must be active and unloaded to have this be called in an ordered way.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterOnEnableCall(OrderedEventCall call, int index)
	{
		RegisterCall(ref _onEnableCalls, OnEnableEvents.Length, call, index);
	}

	/// <summary>
	/// Registers a Start event call - objects use this only to ensure that they are called
	/// should their Awake() or OnEnable() methods get called after Unity calls the Start()
	/// events.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterStartCall(OrderedEventCall call, int index)
	{
		RegisterCall(ref _startCalls, StartEvents.Length, call, index);
	}

	/// <summary>
	/// Registers an Update event call - objects will always have this method called in an ordered way.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterUpdateCall(OrderedEventCall call, int index)
	{
		RegisterCall(ref _updateCalls, UpdateEvents.Length, call, index);
	}

	/// <summary>
	/// Registers a LateUpdate event call - objects will always have this method called in an ordered way.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterLateUpdateCall(OrderedEventCall call, int index)
	{
		RegisterCall(ref _lateUpdateCalls, LateUpdateEvents.Length, call, index);
	}

	/// <summary>
	/// Registers a FixedUpdate event call - objects will always have this method called in an ordered way.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void RegisterFixedUpdateCall(OrderedEventCall call, int index)
	{
		RegisterCall(ref _fixedUpdateCalls, FixedUpdateEvents.Length, call, index);
	}

	/// <summary>
	/// Unregisters an Awake event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterAwakeCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_awakeCalls, call, index);
	}

	/// <summary>
	/// Unregisters an OnEnable event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterOnEnableCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_onEnableCalls, call, index);
	}

	/// <summary>
	/// Unregisters a Start event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterStartCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_startCalls, call, index);
	}

	/// <summary>
	/// Unregisters an Update event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterUpdateCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_updateCalls, call, index);
	}

	/// <summary>
	/// Unregisters a LateUpdate event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterLateUpdateCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_lateUpdateCalls, call, index);
	}

	/// <summary>
	/// Unregisters a FixedUpdate event call.
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	public void UnregisterFixedUpdateCall(OrderedEventCall call, int index)
	{
		UnregisterCall(_fixedUpdateCalls, call, index);
	}

	/// <summary>
	/// Processes the new registered calls - since we require ordered events, we need to update our hashtables
	/// in a safe way that doesn't allow new calls in the middle of a method iteration.
	/// </summary>
	private void ProcessNewRegisteredCalls()
	{
		// Changes apply in queue order, so an add then a remove of the same call cancels out.
		foreach (var registeredCall in _newRegisteredCalls)
		{
			if (registeredCall.Remove)
			{
				registeredCall.CallSet.Remove(registeredCall.CallWrapper);
			}
			else
			{
				registeredCall.CallSet.Add(registeredCall.CallWrapper);
			}
		}

		// Cleared only after all changes apply; this runs only before Start calls, so per-frame
		// changes wait for the next frame's Start step.
		_newRegisteredCalls.Clear();
	}

	/// <summary>
	/// Calls the call sets in order.
	/// </summary>
	/// <param name="callSets">Call sets.</param>
	private static void CallInOrder(HashSet<OrderedEventCallWrapper>[] callSets, bool clear = false, bool checkIfEnabled = false, bool isStart = false)
	{
		if (callSets != null)
		{
			for (int i = 0; i < callSets.Length; i++)
			{
				var callSet = callSets[i];

				// Sets are never changed while this loop runs, since registrations only queue.
				foreach (OrderedEventCallWrapper call in callSet)
				{
					// A destroyed target compares equal to null under Unity rules and is skipped,
					// but it stays in the set.
					if (call.Target != null)
					{
						// The enabled check is skipped for Awake so disabled objects still
						// initialise.
						if (!checkIfEnabled || call.Target.enabled)
						{
							call.Call();
							// A target whose Start calls ran does not queue them again when enabled.
							if (isStart)
								call.Target.StartCallsRun = true;
						}
					}
				}

				if (clear)
				{
					// Stages are cleared one by one after running, so the set is empty on the next
					// pass.
					callSet.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Registers a call in the specified call array.
	/// </summary>
	/// <returns>The call.</returns>
	/// <param name="callSets">Call sets.</param>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	private void RegisterCall(ref HashSet<OrderedEventCallWrapper>[] callSets, int arraySize, OrderedEventCall call, int index)
	{
		if (callSets == null)
		{
			callSets = new HashSet<OrderedEventCallWrapper>[arraySize];

			for (int i = 0; i < arraySize; i++)
			{
				callSets[i] = new HashSet<OrderedEventCallWrapper>();
			}
		}

		// Queued, not applied, so the sets never change during a loop over them.
		_newRegisteredCalls.Add(new RegisteredCall(callSets[index], call, false));
	}

	/// <summary>
	/// Unregisters a call from the specified call array.
	/// </summary>
	/// <returns>The call.</returns>
	/// <param name="callSets">Call sets.</param>
	/// <param name="call">Call.</param>
	/// <param name="index">Index.</param>
	private void UnregisterCall(HashSet<OrderedEventCallWrapper>[] callSets, OrderedEventCall call, int index)
	{
		// Nothing was ever registered for this event when the sets are not made yet.
		if (callSets != null)
			_newRegisteredCalls.Add(new RegisteredCall(callSets[index], call, true));
	}
}
