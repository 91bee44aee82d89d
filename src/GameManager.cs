using System;
using UnityEngine;

namespace LANRIDOR
{
	/// <summary>
	/// The game's money (kept in PlayerPrefs), its info messages and the map marks.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		public static GameManager Instance;
		public Transform mapMarksContainer;
		public string info;

		public int money
		{
			get
			{
				return PlayerPrefs.GetInt("money");
			}
		}

		void Awake()
		{
			Instance = this;
		}

		public void AddMoney(int amount)
		{
			PlayerPrefs.SetInt("money", money + amount);
		}

		public void ShowInfo(string message)
		{
			info = message;
			Console.WriteLine(message);
		}
	}
}
