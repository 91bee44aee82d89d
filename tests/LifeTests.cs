/*
 * Tests stats, passive refresh loops, ages and movement on a fresh player. Probe and Counter count
 * the hooks that StatAbility and PassiveAbility call. Each test adds abilities, wakes the player,
 * then steps or runs the scene and checks the state. The counts expect 50 steps a second for both
 * Update and FixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class Probe : StatAbility
{
	public int lows, normals;

	protected override void OnLowValue()
	{
		lows++;
	}

	protected override void OnNormalValue()
	{
		normals++;
	}
}

public class Counter : PassiveAbility
{
	public int acts;

	/// <summary>
	/// Counts after base.Act, so acts equals the number of Act calls.
	/// </summary>
	public override void Act()
	{
		base.Act();
		acts++;
	}
}

public class LifeTests : World
{
	Player player;
	PlayerTriggerCollider trigger;

	public LifeTests()
	{
		player = NewPlayer(out trigger);
	}

	[Fact]
	public void StatStartsFullAtItsLevelAndTakesCloudData()
	{
		Probe stat = Add<Probe>(player);
		stat.baseStats = 100;
		stat.perLevelBonus = 10;
		stat.level = 2;
		Wake(player);
		Scene.Step();
		// Max is base plus per-level bonus times level: 100 + 10 × 2 = 120.
		Assert.Equal(120, stat.maxValue);
		Assert.Equal(120, stat.Value);
		Assert.Equal(1, stat.statBar.fillAmount);

		// At level 2 the cloud values give max 200 + 5 × 2 = 210 and regeneration 3 + 1 × 2 = 5.
		stat.ApplyCloudData(new Animal.CloudAbilitiesData { baseLevel = 200, perLevelBonus = 5, regeneration = 3, perLevelRegenerationBonus = 1 });
		stat.UpdateLevel();
		Assert.Equal(210, stat.maxValue);
		Assert.Equal(5, stat.regeneration);
	}

	[Fact]
	public void StatValueStaysInRangeAndReportsCrossingLowValue()
	{
		Probe stat = Add<Probe>(player);
		Wake(player);
		Scene.Step();

		// Setting 20 and then 5 from full gives a single low report, so the hook fires on
		// crossing, not on every set. 5 of 100 fills 0.05 of the bar.
		stat.Value = 20;
		stat.Value = 5;
		Assert.Equal((1, 0), (stat.lows, stat.normals));
		Assert.Equal(0.05f, stat.statBar.fillAmount, 3);
		stat.Value = 60;
		Assert.Equal((1, 1), (stat.lows, stat.normals));
		// Values are clamped to 0..max.
		stat.Value = -5;
		Assert.Equal(0, stat.Value);
		stat.Value = 500;
		Assert.Equal(100, stat.Value);

		// While inMenu is set, assignments are ignored.
		stat.inMenu = true;
		stat.Value = 30;
		Assert.Equal(100, stat.Value);
	}

	[Fact]
	public void MaxValueMultiplierScalesMaxAndValue()
	{
		Probe stat = Add<Probe>(player);
		Wake(player);
		Scene.Step();
		stat.Value = 40;

		// The value keeps its share of max: 40 of 100 becomes 60 of 150, and back to 40 at
		// multiplier 1.
		stat.MaxValueMultiplier = 1.5f;
		Assert.Equal((150f, 60f), (stat.maxValue, stat.Value));
		stat.MaxValueMultiplier = 1;
		Assert.Equal((100f, 40f), (stat.maxValue, stat.Value));
	}

	[Theory]
	[InlineData(PassiveAbility.RefreshType.Update, 50)]
	[InlineData(PassiveAbility.RefreshType.FixedUpdate, 50)]
	[InlineData(PassiveAbility.RefreshType.TimedDelay, 4)]
	[InlineData(PassiveAbility.RefreshType.None, 0)]
	public void PassiveActsAsOftenAsItsRefreshType(PassiveAbility.RefreshType type, int actsASecond)
	{
		Counter counter = Add<Counter>(player);
		counter.type = type;
		counter.refreshTime = 0.25f;
		Wake(player);
		Scene.Step();
		Scene.Run(1);
		Assert.InRange(counter.acts, actsASecond - 1, actsASecond);
	}

	[Fact]
	public void PassiveDelayWaitsOnceAndNegativeDelayIsDropped()
	{
		// A 0.5 s delay leaves about half a second of acting, around 25 acts, and is then reset to
		// 0. A negative delay is set to 0 without waiting.
		Counter waits = Add<Counter>(player);
		waits.delay = 0.5f;
		Counter skips = Add<Counter>(player);
		skips.delay = -1;
		Wake(player);
		Scene.Step();
		Scene.Run(1);
		Assert.InRange(waits.acts, 24, 26);
		Assert.Equal(0, waits.delay);
		Assert.InRange(skips.acts, 49, 50);
		Assert.Equal(0, skips.delay);
	}

	[Fact]
	public void DeactivatorStopsThePassiveLoopAndItsRemovalRestartsItOnce()
	{
		Counter counter = Add<Counter>(player);
		Wake(player);
		Scene.Step();
		// Two deactivators are added. Removing only one keeps the loop stopped.
		counter.AddDeactivator(player.gameObject);
		counter.AddDeactivator(this);
		Scene.Run(0.5f);
		Assert.Equal(0, counter.acts);

		counter.RemoveDeactivator(player.gameObject);
		Scene.Run(0.5f);
		Assert.Equal(0, counter.acts);
		// Removing, adding and removing again must restart a single loop: 49–50 acts in 1 s, not
		// double.
		counter.RemoveDeactivator(this);
		counter.AddDeactivator(this);
		counter.RemoveDeactivator(this);
		Scene.Run(1);
		Assert.InRange(counter.acts, 49, 50);
	}

	[Fact]
	public void AgesScaleTheAnimalSwitchAbilitiesAndWrap()
	{
		AttackAbility attack = Attacker(player, trigger);
		MoveAbility move = Add<MoveAbility>(player);
		Health health = Add<Health>(player);
		Add<CustomizeMaterialAbility>(player);
		AgeAbility age = Add<AgeAbility>(player);
		// Age 0 halves scale and stats and deactivates AttackAbility. The name matching no ability
		// must raise no engine error, since Dispose checks for errors.
		age.ages = new List<Age>
		{
			new Age { scale = 0.5f, statsMultiplier = 0.5f, abilitiesTypesToDeactivate = { "AttackAbility", "NoSuchAbility" } },
			new Age(),
			new Age { scale = 2, statsMultiplier = 1.5f },
		};
		Wake(player);
		int changes = 0, grew = 0;
		float ageScale = 0;
		age.AgeChanged += a => changes++;
		age.Grew += a => grew++;
		age.SetAgeAction += scale => ageScale = scale;
		Scene.Step();

		// Starting at age 0: health 100 × 0.5 = 50. One AgeChanged event fires, SetAgeAction
		// passes 0.5 and the camera rig copies the player's scale.
		Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), player.transform.localScale);
		Assert.False(attack.active);
		Assert.Equal((0.5f, 0.5f, 50f), (attack.damageMultiplier, move.speedMultiplyer, health.maxValue));
		Assert.Equal((1, 0.5f), (changes, ageScale));
		Assert.Equal(player.transform.localScale, CameraRigAgeScaler.Instance.transform.localScale);

		// Reaching the middle age restores normal values. Only the last age adds the GrowToAdult
		// task.
		age.Grow();
		Assert.True(attack.active);
		Assert.Equal((1f, 1f, 100f), (attack.damageMultiplier, move.speedMultiplyer, health.maxValue));
		Assert.Equal((2, 1, 0), (changes, grew, Mission.Count(TaskType.GrowToAdult)));

		age.Grow();
		Assert.Equal((2f, 1), (player.transform.localScale.x, Mission.Count(TaskType.GrowToAdult)));
		// Growing past the last age wraps to age 0 and its deactivations.
		age.Grow();
		Assert.Equal((0, 0.5f), (age.selected, player.transform.localScale.x));
		Assert.False(attack.active);
	}

	[Fact]
	public void StickMovesTurnsAndLimitsBackwardsForThePlayer()
	{
		MoveAbility move = Add<MoveAbility>(player);
		move.moveSpeed = 2;
		Wake(player);
		Scene.Step();

		// At moveSpeed 2, one second forward covers about 2 units.
		player.joystick = new Vector2(0, 1);
		Scene.Run(1);
		Assert.InRange(player.transform.position.z, 1.8f, 2.05f);
		Assert.True(player.animator.GetFloat("moveForward") > 0.5f);

		player.joystick = new Vector2(1, 0);
		Scene.Run(1);
		Assert.InRange(player.transform.eulerAngles.y, 85, 91);

		Vector3 start = player.transform.position;
		// Backwards is limited to 0.5–0.75 units in a second, against 2 forwards.
		player.joystick = new Vector2(0, -1);
		Scene.Run(1);
		Assert.InRange(Vector3.Distance(start, player.transform.position), 0.5f, 0.75f);
		Assert.InRange(player.animator.GetFloat("moveForward"), -0.3f, 0);
	}

	[Fact]
	public void BotWalksToItsPathTargetAndStops()
	{
		Bot bot = Walker("Bot", 0, Animal.Side.Neutral, out _);
		bot.transform.position = new Vector3(5, 0, 0);
		Wake(player, bot);
		GameObject target = new GameObject("target");
		target.transform.position = new Vector3(5, 0, 10);
		// The bot stops 0.5–1.2 units short of the target and stays there.
		bot.GetAbility<PathFindAbility>().target = target.transform;

		Scene.Run(8);
		Vector3 stop = bot.transform.position;
		Assert.InRange(Vector3.Distance(stop, target.transform.position), 0.5f, 1.2f);
		Scene.Run(1);
		Near(stop, bot.transform.position, 0.05f);
	}

	[Fact]
	public void RotateToGroundTiltsToTheGroundUnderItOnly()
	{
		int ground = LayerMask.NameToLayer("Ground");
		MoveAbility move = Add<MoveAbility>(player);
		move.rotateToGround = true;
		move.layerMask = 1 << ground;
		// The flier at x 100 has no ground under it and keeps a straight up.
		Bot flier = Body<Bot>("flier", 0);
		flier.transform.position = new Vector3(100, 0, 0);
		MoveAbility flierMove = Add<MoveAbility>(flier);
		flierMove.rotateToGround = true;
		flierMove.layerMask = 1 << ground;
		Wake(player, flier);
		Collider hill = Thing("hill", 10, layer: ground).GetComponent<Collider>();
		hill.transform.position = new Vector3(0, -50, 10);
		hill.radius = 50.5f;
		// The expected up leans toward -z, away from the hill centre at z 10 below the player.
		Vector3 normal = new Vector3(0, 49.5f, -10).normalized;

		Scene.Run(2);
		Assert.True(Vector3.Angle(player.transform.up, normal) < 1, "up " + player.transform.up);
		Assert.Equal(Vector3.up, flier.transform.up);
	}

	[Fact]
	public void MoveSoundPlaysWhileMovingAndIdleSoundWhileStanding()
	{
		MoveAbility move = Add<MoveAbility>(player);
		move.moveSound = new AudioClip();
		move.idleSound = new AudioClip();
		Wake(player);
		player.joystick = new Vector2(0, 1);
		Scene.Run(0.5f);
		Assert.Equal((move.moveSound, true), (player.audioSource.clip, player.audioSource.isPlaying));

		player.joystick = new Vector2(0, 0);
		Scene.Run(0.5f);
		Assert.Equal((move.idleSound, true), (player.audioSource.clip, player.audioSource.isPlaying));
		// Without an idle clip, standing plays nothing.
		move.idleSound = null;
		Scene.Step();
		Assert.False(player.audioSource.isPlaying);
	}

	[Fact]
	public void GroundOrWaterInTheLandTriggerShowsTheFlyButtonWhileActive()
	{
		MoveAbility move = Add<MoveAbility>(player);
		move.landTrigger = trigger;
		move.flyButton = new GameObject("fly");
		move.flyButton.SetActive(false);
		Wake(player);
		Scene.Step();
		// Water under a deactivated move shows no fly button. Once active, a layer 0 rock does not
		// count but a Ground field does.
		move.AddDeactivator(this);
		GameObject pond = Thing("pond", 1, layer: LayerMask.NameToLayer("Water"));
		Scene.Step();
		Assert.False(move.flyButton.activeSelf);

		move.RemoveDeactivator(this);
		pond.transform.position = new Vector3(0, 0, 50);
		Thing("rock", 1);
		Scene.Step();
		Assert.False(move.flyButton.activeSelf);
		Thing("field", 1, layer: LayerMask.NameToLayer("Ground"));
		Scene.Step();
		Assert.True(move.flyButton.activeSelf);
	}
}
