/*
 * Keeps the owner's children across sessions with PlayerPrefs counts and positions. On start it
 * respawns young children from childsCount and then immediately turns them into allies through
 * StartGrowUp, and respawns grown children at their saved grownChild_ positions. After that it
 * follows children reported by MakeChildAbility.ChildBorn through AgeAbility.Grew, Health.Death
 * and AllyAbility.BecameAlly, moving them between childs and grownChilds and rewriting the saved
 * keys.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ParentAbility : Ability
{
    /// <summary>
    /// The position is captured when the child grows and is never refreshed, so saves record where
    /// it grew up.
    /// </summary>
    public class GrownChild
    {
        public ChildAbility child;
        public Vector3 position;

        public GrownChild(ChildAbility _child, Vector3 _position)
        {
            child = _child;
            position = _position;
        }
    }

    public List<ChildAbility> childs;
    public List<GrownChild> grownChilds;

    private MakeChildAbility makeChildAbility;
    private GetAllysAbility getAllysAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        makeChildAbility = GetAbility<MakeChildAbility>();
        getAllysAbility = GetAbility<GetAllysAbility>();

        childs = new List<ChildAbility>();
        grownChilds = new List<GrownChild>();
        // LoadChilds runs before LoadGrownsChilds, so grownChilds is still empty when StartGrowUp
        // checks it.
        LoadChilds();
        LoadGrownsChilds();
        makeChildAbility.ChildBorn += OnChildBorn;
    }

    /// <summary>
    /// Restored children do not pass through OnChildBorn, so no Grew or Death handlers are attached
    /// to them here.
    /// </summary>
    private void LoadChilds()
    {
        var childsCount = PlayerPrefs.GetInt("childsCount");

        for (int i = 0; i < childsCount; i++)
        {
            var child = SpawnChild();
            childs.Add(child);
            child.animal.transform.position = child.animal.transform.position.RandomizeXZ(1);
        }

        foreach (var child in childs)
        {
            child.ForceStart();
        }

        if (childs.Count > 0)
        {
            StartGrowUp();
        }
    }

    public void LoadGrownsChilds()
    {
        var grownChildsCount = PlayerPrefs.GetInt("grownChildsCount");

        for (int i = 0; i < grownChildsCount; i++)
        {
            var positionString = PlayerPrefs.GetString("grownChild_" + i);
            // Parses the text SaveGrownChilds wrote with Vector3.ToString.
            var position = positionString.Vector3FromString();

            var child = SpawnChild();
            child.ForceStart();

            child.animal.transform.position = position;

            var grownChild = new GrownChild(child, position);
            grownChilds.Add(grownChild);
        }
    }

    public void OnChildBorn(ChildAbility child)
    {
        childs.Add(child);
        // The count is saved at once so a restart restores this child.
        PlayerPrefs.SetInt("childsCount", childs.Count);
        child.GetAbility<AgeAbility>().Grew += OnChildGrow;

        var health = child.GetAbility<Health>();
        health.Death += OnChildDies;
    }

    public void OnChildDies(Health health, string source)
    {
        var child = health.GetAbility<ChildAbility>();
        if (child)
        {
            // Lifts the deactivator MakeChild added for this child.
            makeChildAbility.RemoveDeactivator(child);
            childs.Remove(child);
            PlayerPrefs.SetInt("childsCount", childs.Count);
        }

        // Checked even when the dead object had no ChildAbility; emptying the list lifts the
        // self-deactivator MakeChildAbility added when the birth began.
        if (childs.Count == 0)
        {
            LANRIDOR.GameManager.Instance.ShowInfo("All your kids starved to death!");
            makeChildAbility.RemoveDeactivator(makeChildAbility);
        }
    }

    public void OnChildGrow(AgeAbility ageAbility)
    {
        var child = ageAbility.GetAbility<ChildAbility>();
        childs.Remove(child);
        PlayerPrefs.SetInt("childsCount", childs.Count);
        var grownChild = new GrownChild(child, child.animal.transform.position);
        grownChilds.Add(grownChild);

        var allyAbility = child.GetAbility<AllyAbility>();
        if (allyAbility != null)
        {
            // Once the grown child becomes an ally it is dropped from the saved grown list.
            allyAbility.BecameAlly += OnChildBecomeAlly;
        }

        SaveGrownChilds();
    }

    public void OnChildBecomeAlly(AllyAbility ally)
    {
        // Matched by animal, since only the AllyAbility is passed.
        grownChilds.RemoveAll(o => o.child.animal == ally.animal);
        SaveGrownChilds();
    }

    private void SaveGrownChilds()
    {
        // Keys beyond the new count are left in PlayerPrefs but never read, because loading uses
        // only the count.
        PlayerPrefs.SetInt("grownChildsCount", grownChilds.Count);

        for (int i = 0; i < grownChilds.Count; i++)
        {
            var positionString = grownChilds[i].position.ToString();
            PlayerPrefs.SetString("grownChild_" + i, positionString);
        }
    }

    public void RemoveGrownChild(ChildAbility grownChild)
    {
        for (int i = 0; i < grownChilds.Count; i++)
        {
            // Removes the first matching entry only, then rewrites every saved position.
            if (grownChilds[i].child == grownChild)
            {
                grownChilds.RemoveAt(i);
                break;
            }
        }

        PlayerPrefs.SetInt("grownChildsCount", grownChilds.Count);

        for (int i = 0; i < grownChilds.Count; i++)
        {
            var positionString = grownChilds[i].position.ToString();
            PlayerPrefs.SetString("grownChild_" + i, positionString);
        }
    }

    public void StartGrowUp()
    {
        foreach (var child in childs)
        {
            var ally = child.GetAbility<AllyAbility>();
            // Children already recorded as grown are skipped; the list is cleared afterwards even
            // for children without AllyAbility.
            if (ally != null && !grownChilds.Exists(o => o.child == child))
            {
                ally.ForceStart();
                ally.SetAlly(animal);
                getAllysAbility.allies.Add(ally);
            }
        }
        childs.Clear();
        PlayerPrefs.SetInt("childsCount", childs.Count);
    }

    private ChildAbility SpawnChild()
    {
        // Picks a random ally prefab that has a ChildAbility somewhere in its hierarchy.
        var prefabs = GamePrefabs.Instance.allys.Where(b => b.GetComponentInChildren<ChildAbility>() != null).ToArray();

        var childBot = Instantiate(prefabs.RandomItem(),
            animal.transform.position.RandomizeXZ(1) + 0.1f * Vector3.up,
            Quaternion.identity).GetComponent<Animal>();

        var childAbility = childBot.GetAbility<ChildAbility>();
        childAbility.parent = this;

        return childAbility;
    }
}
