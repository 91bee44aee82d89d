using System;
using UnityEngine;

// The host's part in one short run: a player walks up to a deer, kills it, eats its body, then
// walks on to a bush of berries and eats them. Prints the state each second of game time.
Builder.Managers();
Player player = Builder.Animal<Player>(new GameObject("Player"), Vector3.zero, Animal.Side.Ally);
PlayerTriggerCollider mouth = Builder.Trigger(player, 1);
player.gameObject.AddComponent<MoveAbility>().moveSpeed = 2;
AttackAbility attack = player.gameObject.AddComponent<AttackAbility>();
attack.trigger = mouth;
attack.enemyHealthBar = Builder.Bar();
attack.perLevelDamage = new float[] { 10 };
EatAbility eat = player.gameObject.AddComponent<EatAbility>();
eat.trigger = mouth;
player.gameObject.AddComponent<Health>().statBar = Builder.Bar();
player.gameObject.SetActive(true);

Bot deer = Builder.Animal<Bot>(new GameObject("Deer"), new Vector3(0, 0, 4), Animal.Side.Neutral);
Health deerHealth = deer.gameObject.AddComponent<Health>();
deerHealth.baseStats = 10;
deer.gameObject.SetActive(true);

GameObject berries = new GameObject("Berries") { tag = "food" };
berries.transform.position = new Vector3(0, 0, 8);
berries.AddComponent<Collider>();
berries.AddComponent<Food>();

for (int tick = 1; tick <= 70; tick++)
{
	// The user: stick forward until something is in reach, attack what lives, eat what is food.
	bool inReach = mouth.collidedObjects.Exists(o => o != null);
	player.joystick = new Vector2(0, inReach ? 0 : 1);
	if (inReach && deerHealth.Value > 0)
		attack.Act();
	if (eat.active && !eat.isEating)
		eat.Act();
	Scene.Run(0.1f);
	if (tick % 10 == 0)
	{
		Console.WriteLine("{0,4:F1}s player at {1}, deer health {2}, money {3}, KillPeacefulAnimal {4}, Eat {5}, berries {6}",
			Time.time, player.transform.position, deer ? deerHealth.Value.ToString() : "eaten", LANRIDOR.GameManager.Instance.money,
			Mission.Count(Mission.TaskType.KillPeacefulAnimal), Mission.Count(Mission.TaskType.Eat), berries ? "left" : "eaten");
	}
}
