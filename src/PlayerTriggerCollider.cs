using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects in its trigger and tells its itemCheckers of each that enters or leaves.
/// </summary>
public class PlayerTriggerCollider : MonoBehaviour
{
	public List<GameObject> collidedObjects = new List<GameObject>();
	public List<Ability> itemCheckers = new List<Ability>();

	void OnTriggerEnter(Collider other)
	{
		collidedObjects.Add(other.gameObject);
		foreach (Ability checker in itemCheckers.ToArray())
		{
			checker.CheckItem(other.gameObject);
		}
	}

	void OnTriggerExit(Collider other)
	{
		collidedObjects.Remove(other.gameObject);
		foreach (Ability checker in itemCheckers.ToArray())
		{
			checker.UncheckItem(other.gameObject);
		}
	}
}
