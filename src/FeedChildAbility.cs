/*
 * Feeds a parent's children from food held in the mouth. Act calls Fed when GrabAbility holds
 * food. Fed fills each child's satiety and counts the feeding. Every needToFeedTimes feedings, all
 * children grow. Update shows the first child's satiety, which is set once MakeChildAbility
 * reports a birth.
 */
using System;
using UnityEngine;

public class FeedChildAbility: ActiveAbility {

	public Action<FeedChildAbility> Feed;
	public PlayerTriggerCollider trigger;
	public Sprite feedIcon;
	public int needToFeedTimes = 3;
	public int feedTimes = 0;
	private bool showProgress;

	private Satiety childSatiety;
	private GrabAbility grabAbility;
	private ParentAbility parentAbility;

    public override void AbilityStart () {
        base.AbilityStart();

        grabAbility = GetAbility<GrabAbility>();
		parentAbility = GetAbility<ParentAbility>();
		// OnChildsBorn must run before Update can show any progress, since childSatiety stays null
		// until then.
		GetAbility<MakeChildAbility>().Done += OnChildsBorn;

		trigger.itemCheckers.Add(this);
    }

	protected override void Update() {
		base.Update();
		if (childSatiety != null && childSatiety.active) {
			UIController.Instance.ShowProgress(feedIcon, childSatiety.Value / childSatiety.maxValue, 1, false);
		}
	}

	public override void Act() {
		base.Act();
		if (grabAbility.foodInMouth != null) {
			Fed();
		}
	}

	private void OnChildsBorn() {
		// Only the first child's satiety drives the progress bar.
		childSatiety = parentAbility.childs[0].GetAbility<Satiety>();
	}

	public void Fed() {
		feedTimes++;

		foreach(var child in parentAbility.childs) {
            var satiety = child.GetAbility<Satiety>();
			if (satiety) {
                satiety.Value += float.PositiveInfinity;
            }
			Destroy(grabAbility.foodInMouth.gameObject);
		}

		// With needToFeedTimes 3, the third feeding resets the count and grows the children.
		if (feedTimes >= needToFeedTimes) {
			feedTimes = 0;
			AllGrowUp();
		}
	}

	private void AllGrowUp() {
		var childCount = parentAbility.childs.Count;
		if (childCount > 0) {
			// Mission progress goes up by one per growth round, however many children there are.
			Mission.Progress(Mission.TaskType.GrowAChild, 1);
			for (var i = 0; i < parentAbility.childs.Count; i++) {
				// Each round multiplies scale by 1.5, so (1,1,1) becomes (1.5,1.5,1.5), and three
				// rounds give 3.375.
				var newSize = parentAbility.childs[i].animal.transform.localScale * 1.5f;
				parentAbility.childs[i].animal.transform.localScale = newSize;
			}
		}
	}
    
	public override bool CheckItem(GameObject item) {
		var childAnimal = item.GetComponent<Animal>();
		if (childAnimal != null) {
			var child = childAnimal.GetAbility<ChildAbility>();
			// Only objects with an active ChildAbility make feeding available.
			if (child != null && child.active)
			{
				AddActivator(item);
				return true;
			}
		}
        return false;
	}

	public override void UncheckItem(GameObject item) {
		RemoveActivator(item);
	}

}
