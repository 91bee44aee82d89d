/*
 * Makes an animal hostile toward the player. Each Act measures the player's distance, and inside
 * agressiveRadius it activates: it records where this happened, suspends PeacefulAbility, sends
 * the pathfinder after the player and registers with the trigger collider. It calms down only when
 * the player is beyond letItGoRadius from that recorded start point, not from the animal itself.
 * While it is active and the trigger holds other animals, movement is blocked and the attack runs
 * on every Act. CheckItem and UncheckItem keep otherAnimals in step with the trigger.
 */
using UnityEngine;
using System.Collections.Generic;
using LANRIDOR;

public class AgressiveAbility : PassiveAbility
{
    public float agressiveRadius = 20;
    public PlayerTriggerCollider triggerCollider;
    public float letItGoRadius = 30;

    /// <summary>
    /// Squared radii let Act compare sqrMagnitude without a square root; the default of 20 becomes
    /// 400.
    /// </summary>
    float agressiveRadiusSquared;
    float letItGoRadiusSquared;
    Transform player;
    PeacefulAbility peaceful;
    PathFindAbility pathFinder;
    AttackAbility attackAbility;
    MoveAbility move;
    public bool activated = false;
    Vector3 agressiveStartPos;
    List<Animal> otherAnimals;

    public override void AbilityStart()
    {
        base.AbilityStart();

        agressiveRadiusSquared = agressiveRadius * agressiveRadius;
        letItGoRadiusSquared = letItGoRadius * letItGoRadius;

        otherAnimals = new List<Animal>();

        player = Player.Instance.transform;
        peaceful = GetAbility<PeacefulAbility>();
        pathFinder = GetAbility<PathFindAbility>();
        attackAbility = GetAbility<AttackAbility>();
        move = GetAbility<MoveAbility>();
        if (pathFinder)
        {
            pathFinder.needToLookAtTarget = true;
        }
    }

    public override void Act()
    {
        base.Act();

        if (!activated)
        {
            float distSq = (animal.transform.position - player.position).sqrMagnitude;
            if (distSq < agressiveRadiusSquared)
            {
                activated = true;
                agressiveStartPos = animal.transform.position;
                if (peaceful != null)
                {
                    peaceful.AddDeactivator(this);
                }
                if (pathFinder)
                {
                    pathFinder.target = player;
                }
                triggerCollider.itemCheckers.Add(this);
            }
        }
        else
        {
            // Measuring from agressiveStartPos gives hysteresis. With the defaults, aggression
            // starts within 20 units of the animal and ends only past 30 units from the spot where
            // it started.
            float distSq = (agressiveStartPos - player.position).sqrMagnitude;
            if (distSq > letItGoRadiusSquared)
            {
                activated = false;
                if (peaceful != null)
                {
                    peaceful.RemoveDeactivator(this);
                }
                if (pathFinder)
                {
                    pathFinder.target = animal.transform;
                }
                triggerCollider.itemCheckers.Remove(this);
            }
        }

        // Any Animal in the trigger counts here, whatever its side. AttackAbility decides by side
        // which ones actually take damage.
        if (activated && otherAnimals.Count > 0)
        {
            move.AddDeactivator(this);
            attackAbility.Act();
        }
        else
        {
            // The deactivator is withdrawn on every Act that is not attacking, which lets the
            // animal move again as soon as the trigger empties.
            move.RemoveDeactivator(this);
        }
    }

    public override bool CheckItem(GameObject item)
    {
        Animal animal = item.GetComponent<Animal>();
        if (animal != null)
        {
            otherAnimals.Add(animal);
        }
        return base.CheckItem(item);
    }

    public override void UncheckItem(GameObject item)
    {
        Animal animal = item.GetComponent<Animal>();
        if (animal != null)
        {
            otherAnimals.Remove(animal);
        }
        base.UncheckItem(item);
    }
}
