/*
 * Makes an animal follow and defend another animal, called its ally. SetAlly removes it from
 * BotManager's bots, switches its side to Ally, suspends PeacefulAbility, sets the pathfinder on
 * the ally and registers with the trigger. While it is an ally, Act attacks the aggressive animals
 * collected through CheckItem. When there are none, it sphere-casts around itself for activated
 * aggressive animals to chase, or heads back to the ally if the ally is not nearby. DeleteAlly
 * undoes the registration and sets a new side. Its own AgressiveAbility is held deactivated from
 * AbilityStart onward.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AllyAbility : PassiveAbility
{
	public Action <AllyAbility> BecameAlly;
	public PlayerTriggerCollider triggerCollider;

	public bool isAlly;
	public float maxPlayerDistance = 30;
    public bool iFuckedWithYou;
    public float allyDefenseRadius;
	public LayerMask allyDefenseMask;

    protected AgressiveAbility agressiveAbility;
    PathFindAbility pathFindAbility;
	PeacefulAbility peacefulAbility;
	AttackAbility attackAbility;

	Animal ally;
	List <AgressiveAbility> enemies;

	public override void AbilityAwake ()
	{
		base.AbilityAwake ();
		enemies = new List<AgressiveAbility> ();
	}

	public override void AbilityStart ()
	{
		base.AbilityStart ();
		agressiveAbility = GetAbility<AgressiveAbility> ();
		if (agressiveAbility != null)
		{
			agressiveAbility.AddDeactivator (this);
		}
		pathFindAbility = GetAbility<PathFindAbility> ();
		peacefulAbility = GetAbility<PeacefulAbility> ();
		attackAbility = GetAbility<AttackAbility> ();
	}

	public void ForceStart()
	{
		AbilityStart ();
	}

	public void MakeThisAllyNeutral()
	{
		// The method also adds this ability as its own deactivator.
		peacefulAbility.AddDeactivator (this);

		isAlly = false;
		ally = null;
		pathFindAbility.target = null;
		AddDeactivator (this);
	}

	public override void Act ()
	{
		base.Act ();

		if (!isAlly)
            return;

		if (enemies.Count > 0)
		{
			float distToAlly = Vector3.Distance (ally.transform.position, transform.position);
			// If the ally has moved beyond maxPlayerDistance, the whole enemy list is dropped and
			// no attack happens this call.
			if (distToAlly > maxPlayerDistance)
			{
				enemies.Clear ();
				return;
			}
			
			for (int i = 0; i < enemies.Count; i++)
			{
				if (enemies [i].GetAbility <Health>().Value == 0)
				{
					// After RemoveAt the next element shifts into index i, so i-- makes the loop
					// check that element. For example, removing index 1 of [a,b,c] leaves c at
					// index 1, and it is checked next.
					enemies.RemoveAt (i);
					i--;
				}
			}

			attackAbility.Act ();
		}
		else
		{
            //find new agressives
			bool findAlly = false;

			// SphereCastAll sweeps a sphere of allyDefenseRadius upward by the same distance, so
			// it returns every collider on allyDefenseMask within reach of the animal.
			RaycastHit[] hits = Physics.SphereCastAll (animal.transform.position, allyDefenseRadius, Vector3.up, allyDefenseRadius, allyDefenseMask);
			foreach(RaycastHit h in hits)
			{
                Animal hitAnimal = h.collider.GetComponent<Animal>();
                if (hitAnimal != null)
                {
                    AgressiveAbility agressive = hitAnimal.GetAbility<AgressiveAbility>();
                    if (agressive != null && agressive.activated)
                    {
                        // If several activated aggressive animals are hit, the last one in hits
                        // becomes the target.
                        pathFindAbility.target = hitAnimal.transform;
                    }
                    else if (hitAnimal == ally)
                    {
                        findAlly = true;
                    }
                }
			}

			// When the ally is inside the sphere, the target is left as it is, either an aggressor
			// just chosen or the previous target.
			if (!findAlly && ally)
            {
                pathFindAbility.target = ally.transform;
            }

        }
	}

	public override bool CheckItem(GameObject item)
	{
		Animal animal = item.GetComponent<Animal>();
		if (animal != null)
		{
			AgressiveAbility ability = animal.GetAbility <AgressiveAbility> ();
			// Only animals whose aggression is already active on entering the trigger are
			// recorded; UncheckItem removes them whether or not they are active.
			if (ability != null && ability.activated)
			{
				enemies.Add(ability);
			}
		}
		return base.CheckItem (item);
	}	
	public override void UncheckItem(GameObject item)
	{
		Animal animal = item.GetComponent<Animal>();
		if (animal != null)
		{
			AgressiveAbility ability = animal.GetAbility <AgressiveAbility> ();
			if (ability != null)
			{
				enemies.Remove(ability);
			}
		}
		base.UncheckItem(item);
	}

    public void SetAlly(Animal animal)
    {
        BotManager.Instance.bots.Remove(this.animal as Bot);
		if (BecameAlly != null)
			BecameAlly (this);
		peacefulAbility.AddDeactivator (this);
        isAlly = true;
        ally = animal;
		this.animal.side = Animal.Side.Ally;
        pathFindAbility.target = ally.transform;
		triggerCollider.itemCheckers.Add(this);
    }

    public void DeleteAlly(Animal.Side newSide)
    {
        peacefulAbility.RemoveDeactivator(this);
		triggerCollider.itemCheckers.Remove(this);
        ally.GetAbility<GetAllysAbility>().allies.Remove(this);
		isAlly = false;
		ally = null;
		animal.side = newSide;
    }

    protected override void OnDestroy()
    {
		base.OnDestroy ();
        if (ally != null)
        {
            // This keeps the ally's GetAllysAbility list from holding a destroyed ability.
            ally.GetAbility<GetAllysAbility>().allies.Remove(this);
        }
    }
}
