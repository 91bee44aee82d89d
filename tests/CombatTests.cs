/*
 * Drives the game's combat, ally, boss and eating abilities through the simulated scene. Each test
 * builds bots and items with the World helpers, wakes them and steps once so Start has run. It
 * then either calls an ability's Act directly or lets simulated time pass, and checks health,
 * money, mission counts, tags and path targets. xUnit builds a new instance for each test, so the
 * constructor gives every test its own player and trigger collider. Run durations become 0.02 s
 * frames, so Run(0.6f) is 30 frames.
 */
using UnityEngine;
using Xunit;

public class CombatTests : World
{
	Player player;
	PlayerTriggerCollider trigger;

	public CombatTests()
	{
		player = NewPlayer(out trigger);
	}

	/// <summary>
	/// A bot at distance z on the given side, with a Health whose base value defaults to 10, so one
	/// 10-damage hit kills it.
	/// </summary>
	Bot Victim(string name, float z, Animal.Side side, float health = 10)
	{
		Bot bot = Body<Bot>(name, z, side);
		Add<Health>(bot).baseStats = health;
		return bot;
	}

	/// <summary>
	/// The sound is set so that Act can play a one-shot, which the eating test counts on the
	/// player's audio source.
	/// </summary>
	EatAbility Eater()
	{
		EatAbility eat = Add<EatAbility>(player);
		eat.trigger = trigger;
		eat.actionSound = new AudioClip();
		return eat;
	}

	[Fact]
	public void PlayerKillsANeutralAnimalForMoneyAndEatsItsBody()
	{
		AttackAbility attack = Attacker(player, trigger);
		MoveAbility move = Add<MoveAbility>(player);
		Endurance endurance = Add<Endurance>(player);
		EatAbility eat = Eater();
		GrabAbility grab = Add<GrabAbility>(player);
		grab.trigger = trigger;
		Bot deer = Victim("deer", 1, Animal.Side.Neutral);
		Wake(player, deer);
		Scene.Step();

		// Endurance 7 is below the cost of 8, so the first Act is expected to do nothing: health
		// stays 10 and the move delay stays 0.
		attack.enduranceCost = 8;
		endurance.Value = 7;
		attack.Act();
		Assert.Equal((10f, 0f), (deer.GetAbility<Health>().Value, move.delay));
		endurance.Value = 100;
		// With enough endurance one hit kills the 10-health deer. It costs 8 endurance (100 - 8 =
		// 92), pays 25 and turns the body into food that the eat and grab abilities pick up.
		attack.Act();
		Assert.Equal(0, deer.GetAbility<Health>().Value);
		Assert.Equal((25, 1), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.KillPeacefulAnimal)));
		Assert.Equal("food", deer.gameObject.tag);
		Assert.Equal(deer.GetComponent<Food>(), eat.food);
		Assert.True(grab.active);
		Assert.Equal((1f, 0.3f, 92f), (player.animator.GetFloat("attack"), move.delay, endurance.Value));

		eat.Act();
		// Eating the body takes under 1.5 s, destroys it and pays another 25, for 50 in all.
		Scene.Run(1.5f);
		Assert.False(deer);
		Assert.Equal((50, 1), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.Eat)));
	}

	[Theory]
	[InlineData(false, 50, 0)]
	[InlineData(true, 100, 1)]
	public void KillingAnEnemyPaysMoreAndABossCountsTwice(bool boss, int money, int bosses)
	{
		AttackAbility attack = Attacker(player, trigger);
		Add<MoveAbility>(player);
		Bot wolf = Victim("wolf", 1, Animal.Side.Enemie);
		if (boss)
			Add<BossAbility>(wolf);
		Wake(player, wolf);
		Scene.Step();

		attack.Act();
		Assert.Equal((money, 1, bosses), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.KillPredator), Mission.Count(TaskType.KillBoss)));
	}

	[Fact]
	public void AttackHitsOnlyOpposingAnimalsAndShowsTheirHealthForThreeSeconds()
	{
		AttackAbility attack = Attacker(player, trigger);
		MoveAbility move = Add<MoveAbility>(player);
		FlyAbility fly = Add<FlyAbility>(player);
		// While flying, the attack is expected to leave the move delay at 0.
		fly.AddActivator(this);
		Bot friend = Victim("friend", 0.5f, Animal.Side.Ally, 30);
		Bot first = Victim("first", 1, Animal.Side.Enemie, 30);
		Bot second = Victim("second", 1.2f, Animal.Side.Enemie, 30);
		Wake(player, friend, first, second);
		Scene.Step();

		// With one animal per attack, only the nearest opposing bot loses health (30 to 20); the
		// ally at 0.5 is skipped.
		attack.Act();
		Assert.Equal((30f, 20f, 30f), (friend.GetAbility<Health>().Value, first.GetAbility<Health>().Value, second.GetAbility<Health>().Value));
		Assert.Equal(0, move.delay);
		Assert.True(attack.enemyHealthBar.gameObject.activeSelf);
		Assert.Equal(20f / 30, attack.enemyHealthBar.fillAmount, 3);
		Scene.Run(2);
		attack.singeAnimalPerAttack = false;
		// Hitting every animal in reach damages both enemies. The bar stays up 2.5 s after this
		// hit and is gone by 3.1 s, so each hit restarts the three-second window.
		attack.Act();
		Assert.Equal((10f, 20f), (first.GetAbility<Health>().Value, second.GetAbility<Health>().Value));
		Scene.Run(2.5f);
		Assert.True(attack.enemyHealthBar.gameObject.activeSelf);
		Scene.Run(0.6f);
		Assert.False(attack.enemyHealthBar.gameObject.activeSelf);
	}

	[Fact]
	public void AllysKillGivesFoodButNoRewardAndPlayerDamageFollowsLevel()
	{
		AttackAbility attack = Attacker(player, trigger);
		// Level 1 is expected to raise the player's damage to 20.
		attack.level = 1;
		Bot ally = Walker("ally", 10, Animal.Side.Ally, out PlayerTriggerCollider allyTrigger);
		AttackAbility allyAttack = Attacker(ally, allyTrigger);
		Add<AllyAbility>(ally).isAlly = true;
		Bot deer = Victim("deer", 10.5f, Animal.Side.Neutral);
		Wake(player, ally, deer);
		Scene.Step();

		Assert.Equal(20, attack.damage);
		// A kill by an ally still turns the body into food but pays nothing and counts no mission.
		allyAttack.Act();
		Assert.Equal("food", deer.gameObject.tag);
		Assert.Equal((0, 0), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.KillPeacefulAnimal)));
	}

	[Fact]
	public void AggressorChasesAttacksAndGivesUp()
	{
		Add<Health>(player);
		AgressiveAbility wolf = Aggressor("wolf", 15);
		Wake(player, wolf);
		// 0.6 s is 30 frames, enough for the wolf at 15 to notice the player, drop its peaceful
		// walk and target the player.
		Scene.Run(0.6f);
		Assert.True(wolf.activated);
		Assert.False(wolf.GetAbility<PeacefulAbility>().active);
		Assert.Equal(player.transform, wolf.GetAbility<PathFindAbility>().target);

		Scene.Run(12);
		Assert.True(player.GetAbility<Health>().Value < 100);
		// After 12 s the wolf has reached and hurt the player. It is expected to stand still while
		// attacking, moving less than 0.01 in the next second.
		Vector3 standing = wolf.transform.position;
		Scene.Run(1);
		Near(standing, wolf.transform.position, 0.01f);

		// Moving the player to 40 away makes the wolf give up: peaceful again, targeting its own
		// transform and no longer listening to its trigger.
		player.transform.position = new Vector3(0, 0, -40);
		Scene.Run(0.6f);
		Assert.False(wolf.activated);
		Assert.True(wolf.GetAbility<PeacefulAbility>().active);
		Assert.Equal(wolf.transform, wolf.GetAbility<PathFindAbility>().target);
		Assert.DoesNotContain(wolf, wolf.triggerCollider.itemCheckers);
	}

	/// <summary>
	/// A neutral walker with an attack, defending within radius 5 on every layer (~0).
	/// </summary>
	AllyAbility Ally(float z)
	{
		Bot bot = Walker("ally", z, Animal.Side.Neutral, out PlayerTriggerCollider allyTrigger);
		Attacker(bot, allyTrigger);
		AllyAbility ally = Add<AllyAbility>(bot);
		ally.triggerCollider = allyTrigger;
		ally.allyDefenseRadius = 5;
		ally.allyDefenseMask = ~0;
		return ally;
	}

	[Fact]
	public void SetAllyMakesTheNewAllyFollowTheOwner()
	{
		GetAllysAbility allies = Add<GetAllysAbility>(player);
		AllyAbility ally = Ally(10);
		Wake(player, ally);
		Scene.Step();
		int became = 0;
		ally.BecameAlly += a => became++;

		// SetAlly is expected to take the bot out of the bot manager, make both sides Ally, raise
		// BecameAlly once and register the ally with its trigger. After 8 s it has followed the
		// player to within 3.
		ally.SetAlly(player);
		Assert.DoesNotContain(ally.animal, BotManager.Instance.bots);
		Assert.Equal((Animal.Side.Ally, Animal.Side.Ally, 1), (ally.animal.side, player.side, became));
		Assert.False(ally.GetAbility<PeacefulAbility>().active);
		Assert.Contains(ally, ally.triggerCollider.itemCheckers);
		Scene.Run(8);
		Assert.True(Vector3.Distance(player.transform.position, ally.transform.position) < 3);

		allies.allies.Add(ally);
		// DeleteAlly removes the ally from the owner's list at once, but its peaceful walk only
		// resumes on the next frame.
		ally.DeleteAlly(Animal.Side.Neutral);
		Assert.Equal(Animal.Side.Neutral, ally.animal.side);
		Assert.Empty(allies.allies);
		Scene.Step();
		Assert.True(ally.GetAbility<PeacefulAbility>().active);
	}

	[Fact]
	public void AllyFightsActivatedAggressorsNearTheOwner()
	{
		Add<GetAllysAbility>(player);
		Add<Health>(player).baseStats = 1000;
		AllyAbility ally = Ally(4);
		AgressiveAbility wolf = Aggressor("wolf", 6);
		Wake(player, ally, wolf);
		Scene.Step();
		ally.SetAlly(player);
		Health wolfHealth = wolf.GetAbility<Health>();

		// The wolf activates near the owner and the ally retargets it and kills it within the next
		// second.
		Scene.Run(0.6f);
		Assert.True(wolf.activated);
		Assert.Equal(wolf.transform, ally.GetAbility<PathFindAbility>().target);
		Scene.Run(1);
		Assert.Equal(0, wolfHealth.Value);
		Scene.Step();
		// Once the wolf is gone and the owner moves, the ally goes back to following the owner.
		player.transform.position = new Vector3(0, 0, -3);
		Scene.Run(0.5f);
		Assert.Equal(player.transform, ally.GetAbility<PathFindAbility>().target);
	}

	[Fact]
	public void AllyFarFromItsOwnerDropsItsEnemies()
	{
		Add<GetAllysAbility>(player);
		Add<Health>(player).baseStats = 1000;
		AllyAbility ally = Ally(4);
		// The ally starts 4 from the owner, beyond this limit of 3, so it is expected never to
		// strike the wolf.
		ally.maxPlayerDistance = 3;
		AgressiveAbility wolf = Aggressor("wolf", 6);
		wolf.GetComponent<Health>().baseStats = 1000;
		Wake(player, ally, wolf);
		Scene.Step();
		ally.SetAlly(player);

		Scene.Run(3);
		Assert.Equal(1000, wolf.GetAbility<Health>().Value);
	}

	[Fact]
	public void NeutralOrDestroyedAllyLeavesItsOwner()
	{
		GetAllysAbility allies = Add<GetAllysAbility>(player);
		AllyAbility ally = Ally(10);
		Wake(player, ally);
		Scene.Step();
		ally.SetAlly(player);
		allies.allies.Add(ally);

		// Turning neutral clears isAlly, active and the path target.
		ally.MakeThisAllyNeutral();
		Assert.Equal((false, false), (ally.isAlly, ally.active));
		Assert.Null(ally.GetAbility<PathFindAbility>().target);
		ally.SetAlly(player);
		// Destroys are pending until the end of the frame, so the owner's list only empties after
		// Step.
		Object.Destroy(ally.gameObject);
		Scene.Step();
		Assert.Empty(allies.allies);
	}

	[Fact]
	public void BossWalksBackToItsLairAndRoars()
	{
		AgressiveAbility boss = Aggressor("boss", 100);
		BossAbility lair = Add<BossAbility>(boss);
		lair.actionSound = new AudioClip();
		Wake(player, boss);
		Scene.Step();
		// At 25 from its start the boss places a lair mark at its spawn point under the map marks
		// container. It plays one sound, then the lair sound on the next frame.
		boss.transform.position = new Vector3(0, 0, 125);
		Scene.Step();
		Transform target = boss.GetAbility<PathFindAbility>().target;
		Assert.Equal(LANRIDOR.GameManager.Instance.mapMarksContainer, target.parent);
		Assert.Equal(new Vector3(0, 0, 100), target.position);
		Assert.Single(boss.animal.audioSource.oneShots);
		Scene.Step();
		Assert.Equal(lair.actionSound, boss.animal.audioSource.oneShots[1]);

		Scene.Run(15);
		Assert.True(Vector3.Distance(target.position, boss.transform.position) < 1.5f);
		// At 15 from the lair, with no target, the boss is expected not to set out again.
		boss.transform.position = new Vector3(0, 0, 115);
		boss.GetAbility<PathFindAbility>().target = null;
		Scene.Step();
		Assert.Null(boss.GetAbility<PathFindAbility>().target);
	}

	[Fact]
	public void EatingRestoresHealthAndSatietyAndPaysWhenFinished()
	{
		EatAbility eat = Eater();
		Health health = Add<Health>(player);
		Satiety satiety = Add<Satiety>(player);
		Food food = Thing("berries", 0.5f, "food").AddComponent<Food>();
		food.healthRestore = 2;
		Wake(player);
		Scene.Step();
		health.Value = 50;
		satiety.Value = 0;
		Assert.Equal(food, eat.food);

		eat.Act();
		Assert.Equal((true, 1), (eat.isEating, player.audioSource.oneShots.Count));
		Scene.Run(0.5f);
		// With healthRestore 2, health rises 2 and satiety 10 per unit eaten; the UI progress
		// mirrors the food's.
		Assert.Equal(50 + food.eaten * 2, health.Value, 2);
		Assert.Equal(food.eaten * 10, satiety.Value, 2);
		Assert.Equal(food.progress, UIController.Instance.progress);
		// By 1.1 s the food is finished and destroyed, eating stops and it pays 25 with one Eat
		// mission.
		Scene.Run(0.6f);
		Assert.False(food);
		Assert.Equal((false, false), (eat.isEating, eat.active));
		Assert.Equal((25, 1), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.Eat)));
	}

	[Fact]
	public void SpecialFoodFillsQuicksilverOnly()
	{
		EatAbility eat = Eater();
		Health health = Add<Health>(player);
		Quicksilver quicksilver = Add<Quicksilver>(player);
		Food food = Thing("mercury", 0.5f, "specialFood").AddComponent<Food>();
		Wake(player);
		Scene.Step();
		health.Value = 50;
		quicksilver.Value = 0;

		eat.Act();
		Scene.Run(0.1f);
		// Special food fills quicksilver at 34 per unit eaten and leaves health alone. It pays 50
		// but counts no Eat mission.
		Assert.Equal(food.eaten * 34, quicksilver.Value, 2);
		Scene.Run(1);
		Assert.Equal((50f, 100f), (health.Value, quicksilver.Value));
		Assert.Equal((50, 0), (LANRIDOR.GameManager.Instance.money, Mission.Count(TaskType.Eat)));
	}

	[Fact]
	public void FoodLeavingStopsEatingAndTheNextFoodIsTaken()
	{
		EatAbility eat = Eater();
		GameObject first = Thing("first", 0.5f, "food");
		Food second = Thing("second", 1, "food").AddComponent<Food>();
		Wake(player);
		Scene.Step();
		// The first item has the food tag but no Food component. Moving it out of reach ends
		// eating on the next frame, and the Food still in reach is taken.
		eat.CheckItem(first);
		eat.Act();

		first.transform.position = new Vector3(0, 0, 20);
		Scene.Step();
		Assert.False(eat.isEating);
		Assert.Equal(second, eat.food);
	}
}
