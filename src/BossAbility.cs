/*
 * Keeps a boss near its spawn point. AbilityStart places a marker at the spawn position under the
 * map marks container. Each Act, if aggression is not active and the boss has strayed more than 20
 * units, the pathfinder returns it to the marker. The action sound plays on every Act.
 */
using UnityEngine;

public class BossAbility : PassiveAbility
{
	Transform startPos;
	AgressiveAbility agressiveAbility;
	PathFindAbility pathFindAbility;
	public AudioClip actionSound;

	public override void AbilityStart ()
	{
		base.AbilityStart ();
		startPos = new GameObject ("BossStartPos").transform;
		startPos.position = transform.position;
		startPos.SetParent (LANRIDOR.GameManager.Instance.mapMarksContainer);
		agressiveAbility = GetAbility<AgressiveAbility> ();
		pathFindAbility = GetAbility<PathFindAbility> ();
	}

	public override void Act ()
	{
		base.Act ();

		if (agressiveAbility && !agressiveAbility.activated && pathFindAbility)
		{
			float distToStartPos = Vector3.Distance (animal.transform.position, startPos.position);
			if (distToStartPos > 20)
			{
				pathFindAbility.target = startPos;
				agressiveAbility.activated = false;
			}
		}

		if (animal.audioSource != null && actionSound != null)
		{
			animal.audioSource.PlayOneShot (actionSound);
		}
	}
}
