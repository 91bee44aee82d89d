global using TaskType = Mission.TaskType;
using UnityEngine;

/// <summary>
/// Mission progress: the count of each task, kept in PlayerPrefs.
/// </summary>
public static class Mission
{
	public enum TaskType { GrowToAdult, KillPeacefulAnimal, KillPredator, KillBoss, MoveFemaleToHome, MakeAChild, Eat, GrowAChild }

	public static void Progress(TaskType task, int amount)
	{
		PlayerPrefs.SetInt(Key(task), Count(task) + amount);
	}

	public static int Count(TaskType task)
	{
		return PlayerPrefs.GetInt(Key(task));
	}

	static string Key(TaskType task)
	{
		return "mission_" + task;
	}
}
