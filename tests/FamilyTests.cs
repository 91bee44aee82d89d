/*
 * Tests the family cycle: mating at a home, children or eggs, feeding, growth, death and saving
 * between runs. Load builds the scene. It registers the child prefab and the egg prefab, then adds
 * a player with trigger reach 2, a female ally at z 10 and a home at z 50. Arrive pulls the home
 * within reach. Birth also runs the whole mating sequence. The ChildBorn and Done handlers fill
 * born and done, which every test reads. The last test clears the scene and calls Load again
 * without deleting PlayerPrefs, so saved keys carry over.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FamilyTests : World
{
	Player player;
	ParentAbility parent;
	GetAllysAbility allies;
	MakeChildAbility make;
	FeedChildAbility feed;
	GrabAbility grab;
	AllyAbility female;
	Home home;
	/// <summary>
	/// Gets each ChildBorn argument in order. With childsPerBirth 2, one birth fills born[0] and
	/// born[1].
	/// </summary>
	List<ChildAbility> born = new List<ChildAbility>();
	int done;

	public FamilyTests()
	{
		Load();
	}

	// The scene as it loads: prefabs, the male player, a female ally and a home out of reach.
	void Load()
	{
		Bot child = Walker("child", 0, Animal.Side.Neutral, out PlayerTriggerCollider childTrigger, Scene.Prefab("child"));
		Add<AllyAbility>(child).triggerCollider = childTrigger;
		Add<ChildAbility>(child);
		Add<Satiety>(child);
		Add<CustomizeMaterialAbility>(child);
		Add<AgeAbility>(child).ages = new List<Age> { new Age(), new Age(), new Age() };
		Wake(child);
		GamePrefabs.Instance.childBot = child.gameObject;
		GamePrefabs.Instance.allys = new[] { child.gameObject };
		GamePrefabs.Instance.DragonEggs = Scene.Prefab("eggs");
		// The egg shell's colour component is the one the egg test reads through
		// GetComponentInChildren(true).
		Builder.Child(GamePrefabs.Instance.DragonEggs, "shell").AddComponent<CustomizeMaterialAbility>();
		GamePrefabs.Instance.makeChildParticles = Scene.Prefab("particles");

		player = NewPlayer(out PlayerTriggerCollider trigger, 2);
		allies = Add<GetAllysAbility>(player);
		parent = Add<ParentAbility>(player);
		Add<MoveAbility>(player);
		// Colour 2 is what each egg shell is expected to take from its parent.
		Add<CustomizeMaterialAbility>(player).selected = 2;
		make = Add<MakeChildAbility>(player);
		make.triggerCollider = trigger;
		make.childsPerBirth = 2;
		feed = Add<FeedChildAbility>(player);
		feed.trigger = trigger;
		grab = Add<GrabAbility>(player);
		grab.trigger = trigger;
		Bot mother = Walker("female", 10, Animal.Side.Neutral, out PlayerTriggerCollider motherTrigger);
		female = Add<AllyAbility>(mother);
		female.triggerCollider = motherTrigger;
		GameObject house = Thing("home", 50);
		home = house.AddComponent<Home>();
		// The female point sits at x +1 and the male point at x -1 from the home. The first test
		// expects both parents to be placed exactly there.
		home.pointFemale = Builder.Child(house, "female point").transform;
		home.pointFemale.localPosition = new Vector3(1, 0, 0);
		home.pointMale = Builder.Child(house, "male point").transform;
		home.pointMale.localPosition = new Vector3(-1, 0, 0);
		Wake(player, mother);
		make.ChildBorn += c => born.Add(c);
		make.Done += () => done++;
		// The scene steps once before the female becomes an ally and joins the player's ally list.
		// Mating needs her in that list; clearing it stops Act.
		Scene.Step();
		female.SetAlly(player);
		allies.allies.Add(female);
	}

	void Arrive()
	{
		// z 1.5 is inside the player's reach of 2. The step lets the trigger register the home.
		home.transform.position = new Vector3(0, 0, 1.5f);
		Scene.Step();
	}

	void Birth()
	{
		Arrive();
		make.Act();
		// 6.5 s covers the full sequence, which the first test shows ends by 6.2 s (2.1 + 4.1).
		Scene.Run(6.5f);
	}

	[Fact]
	public void MatingAtHomeBringsChildrenNearTheMale()
	{
		Arrive();
		Assert.True(make.active);
		Assert.Equal(1, Mission.Count(TaskType.MoveFemaleToHome));

		make.Act();
		Scene.Step();
		Assert.Equal(home.pointFemale.position, female.transform.position);
		Assert.Equal(home.pointMale.position, player.transform.position);
		// At 2.1 s the controls are hidden and the screen is black. By 6.2 s both are restored.
		Scene.Run(2.1f);
		Assert.Equal((false, Color.black), (UIController.Instance.controlButtons, UIController.Instance.fadeColor));
		Scene.Run(4.1f);
		Assert.Equal((true, new Color(0, 0, 0, 0)), (UIController.Instance.controlButtons, UIController.Instance.fadeColor));
		Assert.Equal((2, 1, 1), (born.Count, done, Mission.Count(TaskType.MakeAChild)));
		Assert.Equal(born, parent.childs);
		foreach (ChildAbility child in born)
		{
			Assert.Equal((home, female.animal, parent), (child.home, child.parentFemale, child.parent));
			Assert.True(Vector3.Distance(player.transform.position, child.transform.position) < 1.5f);
		}
		// After birth the female leaves the ally list and walks on her own. While children live,
		// an added activator still leaves mating inactive.
		Assert.DoesNotContain(female, allies.allies);
		Assert.True(female.GetAbility<MoveAbility>().active);
		Assert.Empty(make.activators);
		make.AddActivator(this);
		Assert.False(make.active);
	}

	[Fact]
	public void EggsTakeTheParentsColourAndHatchAfterTheirTimer()
	{
		make.useEggs = true;
		make.eggGrowTimer = 5;
		Arrive();
		make.Act();
		// With eggGrowTimer 5, the eggs exist after 6.2 s and nothing has hatched yet.
		Scene.Run(6.2f);
		List<GameObject> eggs = new List<GameObject>(make.eggs);
		Assert.Equal(2, eggs.Count);
		Assert.All(eggs, egg => Assert.Equal(2, egg.GetComponentInChildren<CustomizeMaterialAbility>(true).selected));
		Assert.Empty(born);
		Scene.Run(2.5f);
		// 2.5 s of a 5 s timer shows about 0.5 progress.
		Assert.InRange(UIController.Instance.progress, 0.45f, 0.55f);

		// 3.6 s more passes the timer. Both children hatch, and the destroyed egg objects compare
		// as false.
		Scene.Run(3.6f);
		Assert.Equal(2, born.Count);
		Assert.Empty(make.eggs);
		Assert.All(eggs, egg => Assert.False(egg));
	}

	[Fact]
	public void NoHomeOrNoFemaleMeansNoMatingAndAHomeLeavingStopsIt()
	{
		make.AddActivator(this);
		make.Act();
		Assert.Equal((false, false), (make.active, make.inProcess));

		Arrive();
		Assert.True(make.active);
		// Moving the home to z 50 takes it out of reach, which deactivates mating.
		home.transform.position = new Vector3(0, 0, 50);
		Scene.Step();
		Assert.False(make.active);

		Arrive();
		allies.allies.Clear();
		make.Act();
		Assert.Equal((false, false), (make.active, make.inProcess));

		// Restart resets the saved child count to 0.
		PlayerPrefs.SetInt("childsCount", 3);
		make.Restart();
		Assert.Equal(0, PlayerPrefs.GetInt("childsCount"));
	}

	[Fact]
	public void ChildRunsAroundHomeAndItsMotherFollowsIt()
	{
		Birth();
		ChildAbility child = born[1];
		Assert.True(child.active);
		Assert.False(child.GetAbility<PeacefulAbility>().active || child.GetAbility<AllyAbility>().active);
		Assert.False(female.active || female.GetAbility<PeacefulAbility>().active);
		Assert.Equal(child.transform, female.GetAbility<PathFindAbility>().target);

		// The child's path target moves every step but stays within 0.5 of the home in x and z.
		Transform target = child.GetAbility<PathFindAbility>().target;
		Vector3 first = target.position;
		Scene.Step();
		Assert.NotEqual(first, target.position);
		Vector3 offset = target.position - home.transform.position;
		Assert.True(Mathf.Abs(offset.x) <= 0.5f && Mathf.Abs(offset.z) <= 0.5f);

		child.AddDeactivator(this);
		Assert.True(child.GetAbility<PeacefulAbility>().active);
	}

	[Fact]
	public void FoodInTheMouthFeedsTheChildrenAndTheThirdFeedingGrowsThem()
	{
		Birth();
		Assert.True(feed.active);
		// A child at satiety 50 of 100 shows as 0.5 progress.
		born[0].GetAbility<Satiety>().Value = 50;
		Scene.Step();
		Assert.Equal(0.5f, UIController.Instance.progress);

		// Berries tagged food are placed at the player, grabbed and fed. feedTimes counts 1, 2,
		// then 3 % 3 = 0, and that third feeding grows both children to scale 1.5.
		for (int feeding = 1; feeding <= 3; feeding++)
		{
			GameObject berries = Thing("berries", 1.5f, "food");
			berries.transform.position = player.transform.position;
			Scene.Step();
			grab.Act();
			Scene.Step();
			feed.Act();
			Scene.Step();
			Assert.False(berries);
			Assert.Equal(100, born[0].GetAbility<Satiety>().Value);
			Assert.Equal(feeding % 3, feed.feedTimes);
		}
		Assert.All(born, child => Assert.Equal(1.5f, child.transform.localScale.x));
		Assert.Equal(1, Mission.Count(TaskType.GrowAChild));
	}

	[Fact]
	public void ChildrensDeathsAreWatchedAndTheLastMakesMatingPossibleAgain()
	{
		Birth();
		// Damage of 1000 kills the child. The saved count drops to 1, and an activator cannot
		// reopen mating.
		born[0].GetAbility<Health>().ApplyDamage(1000, true, true);
		Assert.Equal(new[] { born[1] }, parent.childs);
		Assert.Equal(1, PlayerPrefs.GetInt("childsCount"));
		make.AddActivator(this);
		Assert.False(make.active);

		// The last death empties the list, sets the starvation message and makes the activator
		// from above effective.
		born[1].GetAbility<Health>().ApplyDamage(1000, true, true);
		Assert.Empty(parent.childs);
		Assert.Equal("All your kids starved to death!", LANRIDOR.GameManager.Instance.info);
		Assert.True(make.active);
	}

	[Fact]
	public void GrownChildrenAreSavedUntilTheyBecomeAllies()
	{
		Birth();
		// Growing moves the child from childs to grownChilds and saves its position under
		// grownChild_0.
		born[0].GetAbility<AgeAbility>().Grow();
		Assert.Equal(new[] { born[1] }, parent.childs);
		Assert.Equal((1, 1), (PlayerPrefs.GetInt("childsCount"), PlayerPrefs.GetInt("grownChildsCount")));
		Assert.Equal(born[0].transform.position.ToString(), PlayerPrefs.GetString("grownChild_0"));

		born[0].GetAbility<AllyAbility>().SetAlly(player);
		Assert.Empty(parent.grownChilds);
		Assert.Equal(0, PlayerPrefs.GetInt("grownChildsCount"));
		born[1].GetAbility<AgeAbility>().Grow();
		parent.RemoveGrownChild(born[1]);
		Assert.Empty(parent.grownChilds);
	}

	[Fact]
	public void NextStartBringsBackGrownChildrenAndMakesSavedChildrenAllies()
	{
		Birth();
		born[0].GetAbility<AgeAbility>().Grow();
		Vector3 grownAt = born[0].transform.position;
		Assert.Empty(Scene.errors);

		// Only the scene and managers are rebuilt; PlayerPrefs keeps the keys saved above.
		Scene.Clear();
		Builder.Managers();
		Load();
		Assert.Single(parent.grownChilds);
		Near(grownAt, parent.grownChilds[0].child.transform.position, 0.01f);
		// The child still counted in childsCount returns as an ally other than the female.
		AllyAbility saved = Assert.Single(allies.allies, a => a != female);
		Assert.Equal((true, Animal.Side.Ally), (saved.isAlly, saved.animal.side));
	}
}
