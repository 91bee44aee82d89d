/*
 * Runs a mating sequence between the owner animal and a randomly chosen eligible ally once a Home
 * is reported to CheckItem. CheckItem records the home and adds an activator when some ally
 * qualifies; Act then picks a qualifying ally and starts MakeChildCoroutine. The coroutine moves
 * both animals to the home, fades the screen, and either creates the children at once or lays
 * eggs, shows their growth for eggGrowTimer seconds and then hatches them. Each child comes from
 * MakeChild, which links it to the home, the female and ParentAbility and announces it through
 * ChildBorn, the event ParentAbility subscribes to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MakeChildAbility : ActiveAbility
{
    /// <summary>
    /// Raised once per child created by MakeChild; ParentAbility adds OnChildBorn here in its
    /// AbilityStart.
    /// </summary>
    public Action<ChildAbility> ChildBorn;
    /// <summary>
    /// Raised once at the end of each birth sequence, after the female is released and before the
    /// activators are dropped.
    /// </summary>
    public Action Done;

    public Age targetAge;
    public PlayerTriggerCollider triggerCollider;

    public bool useEggs;
    /// <summary>
    /// Seconds from laying the eggs to hatching them; the progress shown is elapsed / eggGrowTimer,
    /// so 15 s into a 60 s timer shows 0.25.
    /// </summary>
    public float eggGrowTimer = 60;
    public Sprite eggSprite;
    /// <summary>
    /// SpawnEgg appends to this list and the hatch loop empties it from the front, destroying each
    /// egg as its child is made.
    /// </summary>
    public List<GameObject> eggs;

    /// <summary>
    /// Number of eggs, or of direct children, produced per sequence.
    /// </summary>
    public int childsPerBirth = 1;

    /// <summary>
    /// True from the first step of MakeChildCoroutine until its last line.
    /// </summary>
    [HideInInspector]
    public bool inProcess;

    private GetAllysAbility getAllysAbility;
    private MoveAbility moveAbility;
    private CustomizeMaterialAbility customizeAbility;
    private ParentAbility parentAbility;

    private Home home;
    private Vector3 vecUp = Vector3.up;
    private Transform animalTransform;

    private SleepAbility sleepAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        if (triggerCollider)
        {
            triggerCollider.itemCheckers.Add(this);
        }
        getAllysAbility = GetAbility<GetAllysAbility>();
        moveAbility = GetAbility <MoveAbility>();
        parentAbility = GetAbility<ParentAbility>();
        sleepAbility = GetAbility<SleepAbility>();
        customizeAbility = GetAbility<CustomizeMaterialAbility>();

        animalTransform = animal.transform;
    }

    public override void Act()
    {
        base.Act();
   
        List<AllyAbility> allies = getAllysAbility.allies;
        // RemoveAll mutates the shared allies list itself, so allies with the iFuckedWithYou flag
        // or an active ChildAbility are dropped from GetAllysAbility for good, not just skipped
        // for this pick.
        allies.RemoveAll(o => o.iFuckedWithYou || ((o.GetAbility<ChildAbility>() != null) && o.GetAbility<ChildAbility>().active));
        var female = allies.RandomItem();

        // The home field is only set by CheckItem, so Act without a prior qualifying CheckItem
        // ends here.
        if (female == null || home == null)
        {
            ClearActivators();
            return;
        }
        StartCoroutine(MakeChildCoroutine(female));
    }

    public override bool CheckItem(GameObject item)
    {
        // This local shadows the home field; the field is only overwritten once the ally test
        // below passes.
        Home home = item.GetComponent<Home>();
        if (home != null && getAllysAbility.allies.Count > 0)
        {
            // Same eligibility rule as Act, but read-only: some ally must lack the flag and must
            // not be an active child.
            if (getAllysAbility.allies.Exists(b => !b.iFuckedWithYou && (b.GetAbility<ChildAbility>() == null || !b.GetAbility<ChildAbility>().active)))
            {
                this.home = home;
                // Mission progress is counted on every qualifying CheckItem, not once per birth.
                Mission.Progress(TaskType.MoveFemaleToHome, 1);
                AddActivator(item);
                return true;
            }
        }
        return false;
    }

    public void Restart()
    {
        // Zeroes the saved counters; ParentAbility reads childsCount and grownChildsCount on its
        // next start, so no children are restored.
        PlayerPrefs.SetInt("alliesCount", 0);
        PlayerPrefs.SetInt("childsCount", 0);
        PlayerPrefs.SetInt("grownChildsCount", 0);
    }

    public override void UncheckItem(GameObject item)
    {
        RemoveActivator(item);
    }

    private IEnumerator MakeChildCoroutine(AllyAbility female)
    {
        inProcess = true;
        if (sleepAbility && sleepAbility.button)
        {
            sleepAbility.button.enabled = false;
        }
        // This self-deactivator is not lifted at the end of the coroutine; ParentAbility removes
        // it in OnChildDies once its child list is empty.
        AddDeactivator(this);

        if (home.pointFemale != null)
        {
            female.animal.transform.position = home.pointFemale.position;
        } else
        {
            // Fallback spot when the home has no female point: 3 units up and 3 units to the
            // male's right of the home.
            female.animal.transform.position = home.transform.position + vecUp * 3 + animalTransform.right * 3;
        }

        if (home.pointMale != null)
        {
            animalTransform.position = home.pointMale.position;
        }
        animalTransform.LookAt(female.transform.position.XZ(animalTransform.position));
        // Both animals are frozen for the mating and fade; the female's locks are lifted in the
        // release block further down.
        moveAbility.AddDeactivator(this);
        female.GetAbility<MoveAbility>().AddDeactivator(this);
        female.AddDeactivator(this);
        Instantiate(GamePrefabs.Instance.makeChildParticles, female.animal.transform.position, Quaternion.identity);

        // Two-second wait done by polling Time.time every frame.
        var time = Time.time + 2;
        while (time > Time.time)
        {
            yield return null;
        }
        UIController.Instance.SetControlButtons(false);
        UIController.Instance.FadeTo(Color.black, 1);

        // The screen stays black for 4 s with controls hidden; the 1-second fade back starts
        // afterwards.
        yield return new WaitForSeconds(4);

        UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);
        UIController.Instance.SetControlButtons(true);

        if (useEggs)
        {
            for (int i = 0; i < childsPerBirth; i++)
            {
                SpawnEgg();
            }
            // The male may roam while the eggs grow and is frozen again before hatching.
            moveAbility.RemoveDeactivator(this);
            var eggSpawnTime = Time.time;

            while (eggSpawnTime + eggGrowTimer > Time.time)
            {
                var progress = (Time.time - eggSpawnTime) / eggGrowTimer;
                UIController.Instance.ShowProgress(eggSprite, progress, 1, false);
                yield return null;
            }

            moveAbility.AddDeactivator(this);
            UIController.Instance.SetControlButtons(false);
            UIController.Instance.FadeTo(Color.black, 1);
            yield return new WaitForSeconds(1);

            // Drains the whole eggs list, so every egg in it hatches, each child appearing one
            // unit above its egg.
            while (eggs.Count > 0)
            {
                MakeChild(female,
                    eggs[0].transform.position + vecUp);

                Destroy(eggs[0]);
                eggs.RemoveAt(0);
            }

            UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);
            UIController.Instance.SetControlButtons(true);
        }
        else
        {
            for (int i = 0; i < childsPerBirth; i++)
            {
                MakeChild(female,
                    animalTransform.position.RandomizeXZ(1) + 0.1f * vecUp);
            }
        }

        if (female != null)
        {
            // Removing the female keeps her from being picked for another birth.
            getAllysAbility.allies.Remove(female);
            female.GetAbility<MoveAbility>().RemoveDeactivator(this);
            female.RemoveDeactivator(this);
        }

        if (Done != null)
        {
            Done();
        }

        moveAbility.RemoveDeactivator(this);
        // Relies on RemoveActivator shrinking activators; otherwise this loop would never end.
        while (activators.Count > 0)
        {
            RemoveActivator(activators[0]);
        }
        if (sleepAbility && sleepAbility.button)
        {
            sleepAbility.button.enabled = true;
        }

        Mission.Progress(TaskType.MakeAChild, 1);
        inProcess = false;
    }

    private void SpawnEgg()
    {
        // With a home the egg sits around the home's position at net 0.9 below it (minus 1, plus
        // 0.1); without one it sits 0.1 above a point near the male.
        var target = (!home ? animalTransform.position.RandomizeXZ(1) : home.transform.position.RandomizeXZ(1) - vecUp) + 0.1f * vecUp;
        var eggObject = Instantiate(GamePrefabs.Instance.DragonEggs, target, Quaternion.identity);
        // Passing true includes inactive children in the search; the egg takes the owner's
        // selected customization only when both components exist.
        var parts = eggObject.GetComponentInChildren<CustomizeMaterialAbility>(true);

        if (parts && customizeAbility)
        {
            parts.SetCustom(customizeAbility.selected);
        }

        eggs.Add(eggObject);
    }

    private ChildAbility MakeChild(AllyAbility female, Vector3 targetPosition)
    {
        Animal childBot = Instantiate(GamePrefabs.Instance.childBot, targetPosition, Quaternion.identity).GetComponent<Animal>();
        ChildAbility childAbility = childBot.GetAbility<ChildAbility>();

        childAbility.home = home;
        if (female != null)
        {
            childAbility.parentFemale = female.animal;
        }
        childAbility.parent = parentAbility;

        // Each child adds a deactivator on this ability; ParentAbility.OnChildDies removes it when
        // that child dies.
        AddDeactivator(childAbility);

        if (ChildBorn != null)
        {
            ChildBorn(childAbility);
        }
        return childAbility;
    }
}
