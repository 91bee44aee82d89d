using UnityEngine;

/// <summary>
/// What the screen shows: the progress bar, the control buttons and the fade.
/// </summary>
public class UIController : MonoBehaviour
{
	public static UIController Instance;
	public Sprite progressIcon;
	public float progress;
	public bool progressShown;
	public bool controlButtons = true;
	public Color fadeColor;

	void Awake()
	{
		Instance = this;
	}

	public void ResetProgressBar(Sprite icon, float value)
	{
		ShowProgress(icon, value, 1, false);
	}

	public void ShowProgress(Sprite icon, float value, float maxValue, bool hide)
	{
		progressIcon = icon;
		progress = value / maxValue;
		progressShown = !hide;
	}

	public void SetControlButtons(bool show)
	{
		controlButtons = show;
	}

	public void FadeTo(Color color, float duration)
	{
		fadeColor = color;
	}
}

/// <summary>
/// The prefabs that abilities spawn.
/// </summary>
public class GamePrefabs : MonoBehaviour
{
	public static GamePrefabs Instance;
	public GameObject childBot;
	public GameObject DragonEggs;
	public GameObject makeChildParticles;
	public GameObject[] allys;

	void Awake()
	{
		Instance = this;
	}
}

/// <summary>
/// The camera rig, scaled with the player.
/// </summary>
public class CameraRigAgeScaler : MonoBehaviour
{
	public static CameraRigAgeScaler Instance;

	void Awake()
	{
		Instance = this;
	}

	public void SetScale()
	{
		transform.localScale = Player.Instance.transform.localScale;
	}
}

/// <summary>
/// A bar on screen, shown or hidden with its gameObject.
/// </summary>
public class StatBar : MonoBehaviour
{
	public float fillAmount;
}

/// <summary>
/// A home for mating; either point may be missing.
/// </summary>
public class Home : MonoBehaviour
{
	public Transform pointFemale;
	public Transform pointMale;
}
