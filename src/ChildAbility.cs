/*
 * Moves a child animal around its home and ties its parent to it. On start, it holds the parent
 * female's AllyAbility and PeacefulAbility deactivated and points her pathfinder at the child, so
 * she follows it. Each Act picks a new random point near home for the child's pathfinder. While
 * this ability is active, the child's own peaceful and ally behaviour is suspended and then
 * restored on deactivation.
 */
using UnityEngine;

public class ChildAbility : PassiveAbility
{
	public Home home;
	public float eatFoodRadius = 0.5f;
	public Animal parentFemale;
	public ParentAbility parent;

	EatAbility eatAbility;
	PathFindAbility pathFindAbility;
	PeacefulAbility peacefulAbility;
	AllyAbility allyAbility;

	MoveAbility moveAbility;

	Transform runTargetTransform;

	PeacefulAbility parentPeacefulAbility;
	AllyAbility parentAllyAbility;
	PathFindAbility parentPathFindAbility;

	public override void AbilityAwake ()
	{
		base.AbilityAwake ();
		pathFindAbility = GetAbility<PathFindAbility> ();
		peacefulAbility = GetAbility<PeacefulAbility> ();
		allyAbility = GetAbility<AllyAbility> ();

		moveAbility = GetAbility<MoveAbility> ();
	}

	public override void AbilityStart ()
	{
		base.AbilityStart ();
		if (parentFemale != null)
		{
			parentAllyAbility = parentFemale.GetAbility<AllyAbility>();
			// Assumes the parent has ally, peaceful and pathfinding abilities; none of these
			// lookups is null-checked.
			parentAllyAbility.AddDeactivator(this);
			parentPeacefulAbility = parentFemale.GetAbility<PeacefulAbility>();
			parentPeacefulAbility.AddDeactivator(this);
			parentPathFindAbility = parentFemale.GetAbility<PathFindAbility>();
			parentPathFindAbility.target = transform;
		}
		if (home != null)
		{
			runTargetTransform = new GameObject ("childRunTarget").transform;
			runTargetTransform.position = home.transform.position;
		}
	}

	protected override void OnActivate ()
	{
		base.OnActivate ();
		peacefulAbility.AddDeactivator (this);
		allyAbility.AddDeactivator (this);
	}
	protected override void OnDeactivate ()
	{
		base.OnDeactivate ();
		peacefulAbility.RemoveDeactivator (this);
		allyAbility.RemoveDeactivator (this);
	}

	public void ForceStart()
	{
		AbilityStart ();
	}

	public override void Act ()
	{
		base.Act ();

		if (home != null)
		{
			// Each offset lies in [-eatFoodRadius, eatFoodRadius]. With 0.5, the target falls
			// inside a 1×1 square centred on home.
			float randomX = Random.Range(-1f, 1f) * eatFoodRadius;
			float randomZ = Random.Range(-1f, 1f) * eatFoodRadius;

			if (runTargetTransform == null)
			{
				// Recreates the target marker if it has been destroyed, or if AbilityStart ran
				// before a home was assigned.
				runTargetTransform = new GameObject ("childRunTarget").transform;
			}
			if (runTargetTransform != null)
			{
				runTargetTransform.position = home.transform.position + new Vector3 (randomX, 0, randomZ);
				pathFindAbility.target = runTargetTransform;
			}
		}
	}
}
