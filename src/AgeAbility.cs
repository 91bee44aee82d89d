/*
 * Steps an animal through a list of ages, each with its own scale, stat multiplier and set of
 * abilities to switch off. Grow advances the selected index, wrapping to the first age, and calls
 * Set. Set applies the chosen age: it rescales the animal, moves this ability's deactivator hold
 * from the old age's abilities to the new ones, pushes the multiplier into attack, fire, move and
 * health abilities, and then raises its callbacks. AbilityAwake must run before Grow, because it
 * fills totalObjects, which the wrap-around depends on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AgeAbility : CustomizeAbillity
{
	public Action <AgeAbility> Grew;
	public Action<AgeAbility> AgeChanged;
	public List<Age> ages;
	public Age currentAge;
    public UnityEngine.Events.UnityAction<float> SetAgeAction;

	public override void AbilityAwake ()
	{
		base.AbilityAwake ();
		totalObjects = ages.Count;
	}
	protected override void Set()
	{
		Age age = ages [selected];
		animal.transform.localScale = Vector3.one * age.scale;
		// Only type names that resolve to an ability on this animal are collected; names with no
		// matching ability are skipped.
		List <Ability> newDeactivators = new List<Ability> ();
		foreach (string s in age.abilitiesTypesToDeactivate)
		{
			Type type = Type.GetType (s);
			Ability ability = animal.GetAbility (type);
			if (ability != null)
			{
				newDeactivators.Add (ability);
			}
		}
		//free old deactivators
		if (currentAge != null)
		{
			List <Ability> oldDeactivators = new List<Ability> ();
			foreach (string s in currentAge.abilitiesTypesToDeactivate)
			{
				Type type = Type.GetType (s);
				Ability ability = animal.GetAbility (type);
				if (ability != null)
				{
					oldDeactivators.Add (ability);
				}
			}
			//if deactivator present in new then not free it
			foreach (Ability a in newDeactivators)
			{
				oldDeactivators.Remove (a);
			}
			foreach (Ability a in oldDeactivators)
			{
				a.RemoveDeactivator (this);
			}
		}
		//add new deactivators
		foreach (Ability a in newDeactivators)
		{
			a.AddDeactivator (this);
		}

		// The multiplier replaces earlier values rather than compounding them, so going from an
		// age at 1.5 to one at 1.0 puts every stat back to 1.0.
		ApplyStatsMultiplier (age.statsMultiplier);
		currentAge = age;
		if (AgeChanged != null)
			AgeChanged.Invoke (this);

		GetAbility<CustomizeMaterialAbility>().SetPubl();
		if (CameraRigAgeScaler.Instance)
			CameraRigAgeScaler.Instance.SetScale();
		
		// Mission progress counts only when the third entry of ages is reached by the player's own
		// AgeAbility instance.
		if (currentAge == ages[2] && playerAbility && Player.Instance.abilities.Contains(this))
		{
			Mission.Progress(TaskType.GrowToAdult, 1);
		}

        if (SetAgeAction != null)
        {
            SetAgeAction(currentAge.scale);
        }
	}

	public void Grow ()
	{
		selected++;
		// With three ages, selected goes 2 → 3 → 0, so growing past the last age starts over at
		// the first.
		if (selected >= totalObjects)
			selected = 0;
		Set ();

		// Grew fires after Set has already raised AgeChanged, so AgeChanged listeners see the new
		// age first.
		if (Grew != null)
			Grew.Invoke (this);
	}

	protected void ApplyStatsMultiplier (float multiplier)
	{
		AttackAbility attackAbility = GetAbility <AttackAbility> ();
		if (attackAbility != null)
			attackAbility.damageMultiplier = multiplier;
		TorrentFireAbility fireTorrentAbility = GetAbility <TorrentFireAbility> ();
		if (fireTorrentAbility != null)
			fireTorrentAbility.damageMultiplier = multiplier;
		List<MoveAbility> speedAbilities = GetAbilities <MoveAbility > ();
		foreach (MoveAbility speedAbility in speedAbilities)
			speedAbility.speedMultiplyer = multiplier;
		Health healthAbility = GetAbility <Health> ();
		if (healthAbility != null)
			healthAbility.MaxValueMultiplier = multiplier;
	}
}
