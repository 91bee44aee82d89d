using System;
using UnityEngine;

/// <summary>
/// The animal's life. A hit that takes it to zero kills, and Death is raised once.
/// </summary>
public class Health : StatAbility
{
	public Action<Health, string> Death;

	public bool ApplyDamage(float damage, bool showHit, bool showDeath)
	{
		if (Value <= 0)
		{
			return false;
		}
		Value -= damage;
		if (showHit && animal.animator)
		{
			animal.animator.SetTrigger("hit");
		}
		if (Value > 0)
		{
			return false;
		}
		if (showDeath && animal.animator)
		{
			animal.animator.SetTrigger("death");
		}
		if (Death != null)
		{
			Death(this, "damage");
		}
		return true;
	}
}

public class Endurance : StatAbility
{
	public void Change(float amount)
	{
		Value += amount;
	}
}

public class Satiety : StatAbility
{
}

public class Quicksilver : StatAbility
{
}
