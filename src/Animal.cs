using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An animal and the abilities on it and its children.
/// </summary>
public class Animal : MonoBehaviour
{
	public enum Side { Ally, Neutral, Enemie }

	[Serializable]
	public class CloudAbilitiesData
	{
		public float baseLevel;
		public float perLevelBonus;
		public float regeneration;
		public float perLevelRegenerationBonus;
	}

	public Side side = Side.Neutral;
	public AudioSource audioSource;
	public Animator animator;
	public Rigidbody rb;

	public List<Ability> abilities
	{
		get
		{
			return GetComponentsInChildren<Ability>(true).ToList();
		}
	}

	protected virtual void Awake()
	{
		if (!audioSource)
			audioSource = GetComponent<AudioSource>();
		if (!animator)
			animator = GetComponentInChildren<Animator>(true);
		if (!rb)
			rb = GetComponent<Rigidbody>();
	}

	public T GetAbility<T>() where T : Ability
	{
		return abilities.OfType<T>().FirstOrDefault();
	}

	public Ability GetAbility(Type type)
	{
		return type == null ? null : abilities.FirstOrDefault(type.IsInstanceOfType);
	}

	public List<T> GetAbilities<T>() where T : Ability
	{
		return abilities.OfType<T>().ToList();
	}
}

/// <summary>
/// An animal of the world, listed in BotManager.bots while it lives.
/// </summary>
public class Bot : Animal
{
	protected override void Awake()
	{
		base.Awake();
		BotManager.Instance.bots.Add(this);
	}

	void OnDestroy()
	{
		BotManager.Instance.bots.Remove(this);
	}
}

public class BotManager : MonoBehaviour
{
	public static BotManager Instance;
	public List<Bot> bots = new List<Bot>();

	void Awake()
	{
		Instance = this;
	}
}

/// <summary>
/// The animal the user steers with the on-screen stick: x turns, y goes forward.
/// </summary>
public class Player : Animal
{
	public static Player Instance;
	public Vector2 joystick;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	void Update()
	{
		MoveAbility move = GetAbility<MoveAbility>();
		if (move)
		{
			move.moveDirection = new Vector3(joystick.x, 0, joystick.y);
		}
	}
}
