/*
 * Abilities find their owner in Awake, start once, and keep active in step with two lists,
 * activators and deactivators. Awake takes the nearest Animal on this object or a parent and notes
 * whether it is the Player. GetAbility and its siblings search that Animal's abilities, so they
 * need it to have been found. Start runs AbilityStart only if nothing has run it yet, then
 * recomputes active. Every add, remove or clear of either list recomputes active at once, so a
 * subclass's OnActivate or OnDeactivate runs inside that call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of every ability. It is active once started while nothing deactivates it; an
/// ActiveAbility also needs at least one activator. Each change of active calls OnActivate or
/// OnDeactivate.
/// </summary>
public class Ability : MonoBehaviour
{
	public Animal animal;
	public bool playerAbility;
	public bool inMenu;
	public int level;
	/// <summary>
	/// Editing this list directly leaves active unchanged until the next Add, Remove or Clear call,
	/// and those calls keep the list free of duplicates.
	/// </summary>
	public List<object> activators = new List<object>();

	List<object> deactivators = new List<object>();
	bool started;

	public bool active { get; private set; }

	protected virtual bool NeedsActivator
	{
		get
		{
			return false;
		}
	}

	void Awake()
	{
		animal = GetComponentInParent<Animal>();
		playerAbility = animal is Player;
		AbilityAwake();
	}

	void Start()
	{
		// ForceStart may have started it already.
		if (!started)
		{
			AbilityStart();
		}
		UpdateActive();
	}

	public virtual void AbilityAwake()
	{
	}

	public virtual void AbilityStart()
	{
		// started must be set before active can turn true, so overrides call base first, as
		// GrabAbility does.
		started = true;
		UpdateLevel();
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	public virtual void Act()
	{
	}

	public virtual bool CheckItem(GameObject item)
	{
		return false;
	}

	public virtual void UncheckItem(GameObject item)
	{
	}

	public virtual void UpdateLevel()
	{
	}

	public virtual void ApplyCloudData(Animal.CloudAbilitiesData data)
	{
	}

	public void AddActivator(object activator)
	{
		if (!activators.Contains(activator))
		{
			activators.Add(activator);
		}
		UpdateActive();
	}

	public bool RemoveActivator(object activator)
	{
		bool removed = activators.Remove(activator);
		UpdateActive();
		return removed;
	}

	public void ClearActivators()
	{
		activators.Clear();
		UpdateActive();
	}

	public void AddDeactivator(object deactivator)
	{
		if (!deactivators.Contains(deactivator))
		{
			deactivators.Add(deactivator);
		}
		UpdateActive();
	}

	public void RemoveDeactivator(object deactivator)
	{
		deactivators.Remove(deactivator);
		UpdateActive();
	}

	void UpdateActive()
	{
		// Take an ActiveAbility that has started and has no deactivators: one activator gives
		// true, and removing it gives false and calls OnDeactivate. A plain Ability is true as
		// soon as it has started.
		bool value = started && deactivators.Count == 0 && (!NeedsActivator || activators.Count > 0);
		if (value != active)
		{
			active = value;
			if (value)
			{
				OnActivate();
			}
			else
			{
				OnDeactivate();
			}
		}
	}

	public T GetAbility<T>() where T : Ability
	{
		return animal.GetAbility<T>();
	}

	public Ability GetAbility(Type type)
	{
		return animal.GetAbility(type);
	}

	public List<T> GetAbilities<T>() where T : Ability
	{
		return animal.GetAbilities<T>();
	}
}

/// <summary>
/// An ability used by a button press (Act), shown with buttonSprite while active.
/// </summary>
public class ActiveAbility : Ability
{
	public Sprite buttonSprite;
	public AudioClip actionSound;

	protected override bool NeedsActivator
	{
		get
		{
			return true;
		}
	}
}
