using UnityEngine;

/// <summary>
/// Something to eat: size units, of which eaten are gone. Tagged "specialFood" it is special.
/// </summary>
public class Food : MonoBehaviour
{
	public float size = 10;
	public float eaten;
	public float healthRestore = 1;
	public float satietyRestore = 10;

	public float progress
	{
		get
		{
			return eaten / size;
		}
	}

	public bool isSpecial
	{
		get
		{
			return gameObject.CompareTag("specialFood");
		}
	}

	// An item tagged as food without a Food, such as a killed animal, gets one.
	public static Food Check(GameObject item)
	{
		Food food = item.GetComponent<Food>();
		return food ? food : item.AddComponent<Food>();
	}

	// Eats up to amount and returns what was eaten. The last bite feeds the eater and ends the food.
	public float Eat(EatAbility eater, float amount)
	{
		float bite = Mathf.Min(amount, size - eaten);
		eaten += bite;
		if (eaten >= size)
		{
			eater.Ate(size);
			eater.food = null;
			eater.RemoveActivator(gameObject);
			Destroy(gameObject);
		}
		return bite;
	}
}
