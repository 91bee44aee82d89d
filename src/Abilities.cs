using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steers the animal's MoveAbility to target: turns toward it and, facing it, goes forward until near it.
/// With needToLookAtTarget it keeps facing the target when near.
/// </summary>
public class PathFindAbility : PassiveAbility
{
	public Transform target;
	public bool needToLookAtTarget;
	public float stopDistance = 1;

	public override void Act()
	{
		base.Act();
		Vector3 toTarget = target ? (target.position - animal.transform.position).XZ() : Vector3.zero;
		bool far = toTarget.magnitude > stopDistance;
		Vector3 forward = animal.transform.forward.XZ();
		float angle = Vector3.Angle(forward, toTarget);
		float side = Vector3.Cross(forward, toTarget).y < 0 ? -1 : 1;
		float turn = far || needToLookAtTarget ? side * Mathf.Clamp(angle / 10, 0, 1) : 0;
		GetAbility<MoveAbility>().moveDirection = new Vector3(turn, 0, far && angle < 45 ? 1 : 0);
	}
}

public class PeacefulAbility : PassiveAbility
{
}

public class FlyAbility : ActiveAbility
{
}

public class SleepAbility : ActiveAbility
{
	public Behaviour button;
}

public class TorrentFireAbility : ActiveAbility
{
	public float damageMultiplier = 1;
}

public class GetAllysAbility : Ability
{
	public List<AllyAbility> allies = new List<AllyAbility>();
}

/// <summary>
/// Takes the food in its trigger into the mouth.
/// </summary>
public class GrabAbility : ActiveAbility
{
	public PlayerTriggerCollider trigger;
	public Food foodInMouth;

	GameObject item;

	public override void AbilityStart()
	{
		base.AbilityStart();
		trigger.itemCheckers.Add(this);
	}

	public override bool CheckItem(GameObject item)
	{
		if (!item.CompareTag("food") && !item.CompareTag("specialFood"))
		{
			return false;
		}
		this.item = item;
		AddActivator(item);
		return true;
	}

	public override void UncheckItem(GameObject item)
	{
		if (RemoveActivator(item) && this.item == item)
		{
			this.item = null;
		}
	}

	public override void Act()
	{
		base.Act();
		if (item)
		{
			foodInMouth = Food.Check(item);
			item.transform.SetParent(animal.transform);
		}
	}
}

/// <summary>
/// One of totalObjects options, chosen by selected and applied by Set when it starts.
/// </summary>
public class CustomizeAbillity : Ability
{
	public int totalObjects;
	public int selected;

	public override void AbilityStart()
	{
		base.AbilityStart();
		Set();
	}

	protected virtual void Set()
	{
	}
}

/// <summary>
/// The animal's colour option. The materials are missing art: applying one is a blank placeholder.
/// </summary>
public class CustomizeMaterialAbility : CustomizeAbillity
{
	public void SetCustom(int index)
	{
		selected = index;
		Set();
	}

	public void SetPubl()
	{
		Set();
	}
}

[Serializable]
public class Age
{
	public float scale = 1;
	public float statsMultiplier = 1;
	public List<string> abilitiesTypesToDeactivate = new List<string>();
}
