/*
 * Performs a melee attack from whatever the trigger currently touches. Act runs only if there is
 * enough endurance. It damages animals of another side that still have health, by default stopping
 * at the first such animal. When a hit returns true it tags the target as food, and for the player
 * it also pays money, counts mission progress and hands the body to the eat and grab abilities.
 * Each Act then fires the attack animation, adds a movement delay unless the animal is flying, and
 * spends endurance. The player's damage comes from perLevelDamage at the current level, and hits
 * on the player's side also show the target's health bar for three seconds.
 */
using UnityEngine;
using System.Collections;
using LANRIDOR;

public class AttackAbility : ActiveAbility
{
    public float damage = 10;
    public float damageMultiplier = 1;
    public float[] perLevelDamage;
    public float animationDuration = 0.3f;
    public bool singeAnimalPerAttack = true;

    public float enduranceCost = 5;
    public PlayerTriggerCollider trigger;
    public StatBar enemyHealthBar;
    [HideInInspector]
    public Coroutine showEnemiesHealthCoroutine;

    MoveAbility moveAbility;
    Endurance endurance;
    EatAbility eatAbility;
    GrabAbility grabAbility;
    FlyAbility flyAbility;

    bool isAlly;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        // The ability registers itself as its own activator, so it starts active without any other
        // ability enabling it.
        AddActivator(this);
    }

    public override void AbilityStart()
    {
        base.AbilityStart();

        moveAbility = GetAbility<MoveAbility>();
        endurance = GetAbility<Endurance>();
        eatAbility = GetAbility<EatAbility>();
        grabAbility = GetAbility<GrabAbility>();
        flyAbility = GetAbility<FlyAbility>();

        AllyAbility allyAbility = GetAbility<AllyAbility>();
        if (allyAbility && allyAbility.isAlly)
        {
            isAlly = true;
        }

        if (playerAbility && !inMenu)
        {
            enemyHealthBar.gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (inMenu)
        {
            return;
        }
    }

    bool CheckEndurance()
    {
        // An animal without Endurance can always attack. With a cost of 5 and endurance at 4, Act
        // returns before any damage, animation or cost.
        return endurance == null || endurance.Value >= enduranceCost;
    }

    public override void Act()
    {
        base.Act();
        if (!CheckEndurance())
        {
            return;
        }

        foreach (GameObject coll in trigger.collidedObjects)
        {
            if (coll != null)
            {
                Animal enemyAnimal = coll.GetComponent<Animal>();
                if (enemyAnimal != null && animal.side != enemyAnimal.side)
                {
                    Health enemyHealth = enemyAnimal.GetAbility<Health>();
                    if (enemyHealth != null && enemyHealth.Value > 0)
                    {
                        // Damage is damage × damageMultiplier; 10 with the adult multiplier of 1.5
                        // deals 15.
                        if (enemyHealth.ApplyDamage(damage * damageMultiplier, true, true))
                        {
                            if (isAlly)
                            {
                                // An ally's hit only retags the target; rewards and pickup apply
                                // only when this is the player's ability.
                                enemyAnimal.gameObject.tag = "food";
                            }
                            else if (playerAbility)
                            {
                                if (enemyAnimal.side == Animal.Side.Neutral)
                                {
                                    // Rewards are 25 for a neutral animal, 100 for an enemy with
                                    // BossAbility and 50 for any other enemy. Boss kills also
                                    // count toward KillPredator.
                                    GameManager.Instance.AddMoney(25);
                                    Mission.Progress(TaskType.KillPeacefulAnimal, 1);
                                }
                                else if (enemyAnimal.side == Animal.Side.Enemie)
                                {
                                    if (enemyAnimal.GetAbility<BossAbility>() != null)
                                    {
                                        GameManager.Instance.AddMoney(100);
                                        Mission.Progress(TaskType.KillPredator, 1);
										Mission.Progress(TaskType.KillBoss, 1);
                                    }
                                    else
                                    {
                                        GameManager.Instance.AddMoney(50);
                                        Mission.Progress(TaskType.KillPredator, 1);
                                    }
                                }

                                enemyAnimal.gameObject.tag = "food";
                                if (eatAbility)
                                {
                                    eatAbility.CheckItem(enemyAnimal.gameObject);
                                }
                                if (grabAbility)
                                {
                                    grabAbility.CheckItem(enemyAnimal.gameObject);
                                }
                            }
                        }
                        // Targets with infinite max health get no bar. Otherwise, 30 health out of
                        // 120 shows a fill of 0.25.
                        if (playerAbility && enemyHealth.maxValue != Mathf.Infinity)
                        {
                            ShowEnemyHealth(enemyHealth.Value / enemyHealth.maxValue);
                        }
                    }

                    // This break is outside the health check, so the loop stops at the first
                    // animal of another side even if it had no health left to take.
                    if (singeAnimalPerAttack)
                    {
                        break;
                    }
                }
            }
        }

        animal.animator.SetTrigger("attack");
        if (flyAbility == null || !flyAbility.active)
        {
            // Delays add up, so repeated attacks on the ground stack movement delay by
            // animationDuration each time.
            moveAbility.delay += animationDuration;
        }

        if (endurance != null)
        {
            endurance.Change(-enduranceCost);
        }
    }

    public void ShowEnemyHealth(float value)
    {
        enemyHealthBar.fillAmount = value;

        if (showEnemiesHealthCoroutine != null)
            StopCoroutine(showEnemiesHealthCoroutine);
        showEnemiesHealthCoroutine = StartCoroutine(ShowEnemiesHealthCoroutine());
    }

    IEnumerator ShowEnemiesHealthCoroutine()
    {
        enemyHealthBar.gameObject.SetActive(true);
        float t = Time.time + 3;
        while (t > Time.time)
        {
            // Yielding 0 waits one frame, so the loop polls Time.time once per frame.
            yield return 0;
        }
        enemyHealthBar.gameObject.SetActive(false);
    }

    public override void UpdateLevel()
    {
        base.UpdateLevel();
        if (playerAbility)
        {
            // The level is used directly as an index, so perLevelDamage must have an entry for
            // every level the player can reach.
            damage = perLevelDamage[level];
        }
    }
}
