using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Game classes: the ordered stage calls, the collision damage rule and the layer masks.
/// </summary>
[Collection("engine")]
public class GameTests
{
	/// <summary>
	/// "object.Stage" per stage method called, in call order.
	/// </summary>
	private static readonly List<string> Calls = new List<string>();

	/// <summary>
	/// Logs the stages both kinds of staged behaviour share.
	/// </summary>
	public class Staged : OrderedBehavior
	{
		protected void Log(string stage) { Calls.Add(name + "." + stage); }
		public void Awake0() { Log("Awake0"); }
		public void Awake2() { Log("Awake2"); }
		public void OnEnable1() { Log("OnEnable1"); }
		public void Start0() { Log("Start0"); }
		public void Update0() { Log("Update0"); }
	}

	/// <summary>
	/// A second kind with the stages in between, so that both kinds interleave.
	/// </summary>
	public class OtherStaged : Staged
	{
		public void Awake1() { Log("Awake1"); }
		public void OnEnable0() { Log("OnEnable0"); }
		public void Start2() { Log("Start2"); }
		public void Update2() { Log("Update2"); }
	}

	private readonly Commands _host = new Commands(TextWriter.Null);

	public GameTests()
	{
		Scenes.Register();
	}

	private static string[] StagesOf(string obj)
	{
		return Calls.Where(c => c.StartsWith(obj + ".")).Select(c => c.Substring(obj.Length + 1)).ToArray();
	}

	[Fact]
	public void StageMethodsRunInStageOrderAtSceneStartAndOnInstantiate()
	{
		EngineHost.RegisterScene("staged", () =>
		{
			new GameObject("Controller").AddComponent<OrderedBehaviorController>();
			new GameObject("a").AddComponent<Staged>();
			new GameObject("b").AddComponent<OtherStaged>();
		});
		Calls.Clear();
		EngineHost.LoadLevelNow("staged");
		_host.Frames(1);

		// Every object's stage n runs before any object's stage n + 1.
		var order = new[] { "Awake0", "Awake1", "Awake2", "OnEnable0", "OnEnable1", "Start0", "Start2", "Update0", "Update2" };
		var ranks = Calls.Select(c => System.Array.IndexOf(order, c.Substring(2))).ToArray();
		Assert.Equal(ranks.OrderBy(r => r), ranks);
		Assert.Equal(new[] { "Awake0", "Awake2", "OnEnable1", "Start0", "Update0" }, StagesOf("a"));
		Assert.Equal(order, StagesOf("b"));

		// A later instance runs its Awake and OnEnable stages at once, the rest from the next frame.
		var prefab = EngineHost.BuildPrefab(() => new GameObject("c").AddComponent<OtherStaged>().gameObject);
		Calls.Clear();
		var clone = OrderedBehavior.Instantiate(prefab.GetComponent<OtherStaged>());
		Assert.Equal(new[] { "Awake0", "Awake1", "Awake2", "OnEnable0", "OnEnable1" }, StagesOf(clone.name));
		_host.Frames(1);
		Assert.Equal(order, StagesOf(clone.name));
	}

	[Fact]
	public void StartStageWaitsForAnObjectDeactivatedBeforeItAndRunsOnce()
	{
		EngineHost.RegisterScene("staged", () => new GameObject("Controller").AddComponent<OrderedBehaviorController>());
		EngineHost.LoadLevelNow("staged");
		_host.Frames(1);
		var prefab = EngineHost.BuildPrefab(() => new GameObject("d").AddComponent<OtherStaged>().gameObject);
		var clone = (OtherStaged)OrderedBehavior.Instantiate(prefab.GetComponent<OtherStaged>());
		clone.gameObject.active = false;
		_host.Frames(1);
		Calls.Clear();

		clone.gameObject.active = true;
		_host.Frames(1);
		clone.gameObject.active = false;
		clone.gameObject.active = true;
		_host.Frames(1);
		Assert.Equal(new[] { "Start0", "Start2" }, StagesOf(clone.name).Where(s => s.StartsWith("Start")));

		// No late update was ever registered; withdrawing one is a no-op.
		OrderedBehaviorController.Instance.UnregisterLateUpdateCall(clone.Update0, 0);
		_host.Frames(1);
	}

	[Fact]
	public void CollisionDamageIsTheShipsShareOfTheImpulseTimesItsFactor()
	{
		var constants = new GameObject("Constants").AddComponent<Constants>();
		constants.CollisionOperationalDamageFactor = 1f;
		constants.CollisionStructuralDamageFactor = 0.5f;
		var impulse = new Vector3(18, 24, 0); // magnitude 30

		// The same impulse jolts the lighter body more: masses 1 and 2 share it 20 to 10.
		Assert.Equal(20, constants.GetCollisionOperationalDamage(1f, 2f, impulse));
		Assert.Equal(10, constants.GetCollisionOperationalDamage(2f, 1f, -impulse));
		Assert.Equal(10, constants.GetCollisionStructuralDamage(1f, 2f, impulse));
	}

	[Fact]
	public void AllegianceLayersAre28To31AndEnemiesAreTheOtherThree()
	{
		Assert.Equal(1 << 28, Layers.GetAllegianceMask(0));
		Assert.Equal(1 << 31, Layers.GetAllegianceMask(3));
		Assert.Equal(1 << 28 | 1 << 30 | 1 << 31, Layers.GetEnemyMask(1));
		// Together they make the ship collision mask, which leaves out layer 12 (asteroids).
		Assert.Equal(-268435456, Layers.GetEnemyMask(2) | Layers.GetAllegianceMask(2));
	}
}
