/*
 * Lets an animal eat food objects picked up by its trigger collider. CheckItem and UncheckItem
 * keep the current food in sync with what the trigger touches, and Act starts eating if food is
 * set. Update then eats a share each frame and turns it into health, satiety or quicksilver. Ate
 * ends the meal and pays the player's reward.
 */
using UnityEngine;

public class EatAbility: ActiveAbility {

	public PlayerTriggerCollider trigger;
	public float eatSpeed = 10;

	public int specialFoodReward = 50;

	public Food food;
	private Quicksilver quicksilver;
	public bool isEating = false;
	private Health health;
	private Satiety satiety;

	public override void AbilityStart() {
		base.AbilityStart();
		health = GetAbility<Health>();
		satiety = GetAbility<Satiety>();
		quicksilver = GetAbility<Quicksilver>();
		trigger.itemCheckers.Add(this);
	}

	public override void Act() {
		if (food != null) {
			isEating = true;
			UIController.Instance.ResetProgressBar(buttonSprite, food.progress);
			animal.audioSource.PlayOneShot(actionSound);
		}
	}

	protected override void Update () {
		base.Update();
        if (food != null && isEating) {
            animal.animator.SetTrigger("eating");

            // The amount bitten scales with frame time, so eating runs at the same pace at any
            // frame rate.
            var eaten = food.Eat(this, eatSpeed * Time.deltaTime);
            
            // Checked again after Eat, so no restore happens if food was cleared during that call.
            if (food != null && eaten > 0) {
                UIController.Instance.ShowProgress(buttonSprite, food.progress, 1, false);
                if (health != null && !food.isSpecial) {
                    health.Value += eaten*food.healthRestore;
                }
                if (quicksilver != null && food.isSpecial) {
                    quicksilver.Value += eaten*quicksilver.maxValue*0.34f;
                }
                if (satiety != null && !food.isSpecial) {
                    // satietyRestore is a percentage of maxValue: eaten 0.5, satietyRestore 20 and
                    // maxValue 100 give 0.5 × 20 × 0.01 × 100 = 10.
                    var satietyRestore = eaten * food.satietyRestore * 0.01f * satiety.maxValue;
                    satiety.Value += satietyRestore;
                }
            }
        }
	}

    public void Ate(float size) {
        if (playerAbility) {
            // Plain food pays a fixed 25, while special food pays specialFoodReward.
            LANRIDOR.GameManager.Instance.AddMoney(!food.isSpecial ? 25 : specialFoodReward);
			if (!food.isSpecial) {
				Mission.Progress(Mission.TaskType.Eat, 1);
			}
        }
        isEating = false;
    }

	public override bool CheckItem(GameObject item) {
        var result = false;
		if (food == null) {
			isEating = false;
		}

		if (item != null) {
			// Any food-tagged item replaces the current food, even during a meal.
			if (item.CompareTag("food") || item.CompareTag("specialFood")) {
				AddActivator(item);
				food = Food.Check(item);
                result = true;
			}
		}

		if (food == null) {
			isEating = false;
		}
		
        return result;
	}

	public override void UncheckItem(GameObject item) {
		if (RemoveActivator(item)) {
			if (food != null && food.gameObject == item) {
				isEating = false;
				food = null;
			}
			// Falls back to the first other touching object that CheckItem accepts, so nearby food
			// can still be eaten.
			foreach(var newItem in trigger.collidedObjects) {
				if (newItem != null) {
					if (CheckItem(newItem)) {
						break;
					}
				}
			}
		}
	}

}
