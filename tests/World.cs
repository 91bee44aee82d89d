global using TaskType = Mission.TaskType;
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new scene with the game's managers, as the host does; bodies are built
/// asleep and woken with Wake once their fields are set. No engine error may be left at the end.
/// </summary>
public abstract class World : IDisposable
{
	protected World()
	{
		Scene.Clear();
		PlayerPrefs.DeleteAll();
		Builder.Managers();
	}

	public void Dispose()
	{
		Assert.Empty(Scene.errors);
	}

	protected static T Body<T>(string name, float z, Animal.Side side = Animal.Side.Neutral) where T : Animal, new()
	{
		return Builder.Animal<T>(new GameObject(name), new Vector3(0, 0, z), side);
	}

	protected static T Add<T>(Component owner) where T : Component, new()
	{
		T component = owner.gameObject.AddComponent<T>();
		if (component is StatAbility stat)
		{
			stat.statBar = Builder.Bar();
		}
		return component;
	}

	protected static void Wake(params Component[] owners)
	{
		foreach (Component owner in owners)
		{
			owner.gameObject.SetActive(true);
		}
	}

	protected static GameObject Thing(string name, float z, string tag = "Untagged", int layer = 0)
	{
		GameObject thing = new GameObject(name) { tag = tag, layer = layer };
		thing.transform.position = new Vector3(0, 0, z);
		thing.AddComponent<Collider>();
		return thing;
	}

	protected static Player NewPlayer(out PlayerTriggerCollider trigger, float reach = 1)
	{
		Player player = Body<Player>("Player", 0, Animal.Side.Ally);
		trigger = Builder.Trigger(player, reach);
		return player;
	}

	// A bot that follows a path: PathFind, Peaceful and Move, with a trigger and health.
	protected static Bot Walker(string name, float z, Animal.Side side, out PlayerTriggerCollider trigger, GameObject body = null)
	{
		Bot bot = Builder.Animal<Bot>(body ?? new GameObject(name), new Vector3(0, 0, z), side);
		trigger = Builder.Trigger(bot, 1);
		Add<PathFindAbility>(bot);
		Add<PeacefulAbility>(bot);
		Add<MoveAbility>(bot).moveSpeed = 2;
		Add<Health>(bot);
		return bot;
	}

	protected static AttackAbility Attacker(Animal animal, PlayerTriggerCollider trigger)
	{
		AttackAbility attack = Add<AttackAbility>(animal);
		attack.trigger = trigger;
		attack.enemyHealthBar = Builder.Bar();
		attack.perLevelDamage = new float[] { 10, 20 };
		return attack;
	}

	// An enemy that chases the player within 20 units, attacking every half second.
	protected static AgressiveAbility Aggressor(string name, float z)
	{
		Bot bot = Walker(name, z, Animal.Side.Enemie, out PlayerTriggerCollider trigger);
		Attacker(bot, trigger);
		AgressiveAbility agressive = Add<AgressiveAbility>(bot);
		agressive.triggerCollider = trigger;
		agressive.type = PassiveAbility.RefreshType.TimedDelay;
		agressive.refreshTime = 0.5f;
		return agressive;
	}

	protected static void Near(Vector3 expected, Vector3 actual, float tolerance)
	{
		Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", was " + actual);
	}
}
