using UnityEngine;

/// <summary>
/// The host's part of loading a scene, done in code: the game's managers and animal bodies. A body
/// is made inactive, so that its fields can be set before it wakes (SetActive(true)), as a scene
/// file would set them.
/// </summary>
public static class Builder
{
	public static void Managers()
	{
		GameObject managers = new GameObject("Managers");
		managers.AddComponent<LANRIDOR.GameManager>().mapMarksContainer = new GameObject("MapMarks").transform;
		managers.AddComponent<UIController>();
		managers.AddComponent<BotManager>();
		managers.AddComponent<GamePrefabs>();
		new GameObject("CameraRig").AddComponent<CameraRigAgeScaler>();
	}

	// A body with a solid collider, a rigidbody, a sound source and an animated model.
	public static T Animal<T>(GameObject body, Vector3 position, Animal.Side side) where T : Animal, new()
	{
		body.SetActive(false);
		body.transform.position = position;
		body.AddComponent<Collider>();
		body.AddComponent<Rigidbody>().drag = 5;
		body.AddComponent<AudioSource>();
		Child(body, "model").AddComponent<Animator>();
		T animal = body.AddComponent<T>();
		animal.side = side;
		return animal;
	}

	public static PlayerTriggerCollider Trigger(Component owner, float radius)
	{
		Collider collider = Child(owner.gameObject, "trigger").AddComponent<Collider>();
		collider.isTrigger = true;
		collider.radius = radius;
		return collider.gameObject.AddComponent<PlayerTriggerCollider>();
	}

	public static StatBar Bar()
	{
		return new GameObject("bar").AddComponent<StatBar>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		child.transform.localPosition = Vector3.zero;
		return child;
	}
}
