/*
 * Persistent single instance that switches the film-grain background by enabling or disabling its
 * camera; it starts enabled, and later duplicates destroy themselves.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilmGrainBgVideo : Singleton<FilmGrainBgVideo>
{
	[SerializeField]
	private Camera _camera;

	private void Awake()
	{
		if (Singleton<FilmGrainBgVideo>.instance != null && Singleton<FilmGrainBgVideo>.instance != this)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		Singleton<FilmGrainBgVideo>.instance = this;
		Object.DontDestroyOnLoad(base.gameObject);
		TurnOn();
	}

	public void TurnOn()
	{
		_camera.enabled = true;
	}

	public void TurnOff()
	{
		_camera.enabled = false;
	}
}
