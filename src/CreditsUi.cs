/*
 * Shows the end-of-game credits over a looping background video. DisplayCredits resets state,
 * creates and prepares the looping player and builds the cast list, then starts two coroutines
 * that each wait for that player to be prepared before fading in the video and scrolling the
 * credits. The host generates the cast and shares it through a room property that other clients
 * read back, so every client shows the same roles. A countdown string passed in from outside
 * pauses and hides the scroll. StartTransitionVideo tears down the looping video and stops all
 * coroutines, and the stored delegate fires when TransitionVideoPlayerComplete runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class CreditsUi : MonoBehaviour
{
	public delegate void OnTransitionVideoComplete();

	/// <summary>
	/// Serializable so JsonHelper can write an array of these into the room property and other
	/// clients can read it back.
	/// </summary>
	[Serializable]
	public class CreditsCast
	{
		public string role;

		public string name;
	}

	private OnTransitionVideoComplete _onTransitionVideoComplete;

	[SerializeField]
	private GameObject _uiHolder;

	[SerializeField]
	private RawImage _playbackTarget;

	[SerializeField]
	private RectTransform _creditsScroll;

	[SerializeField]
	private GameObject _nextGameCountdownHolder;

	[SerializeField]
	private TMP_Text _countdownText;

	[SerializeField]
	private GameObject _cast;

	[SerializeField]
	private TMP_Text _castNamesText;

	[SerializeField]
	private float _scrollSpeed = 400f;

	[SerializeField]
	private RectTransform _postCastRect;

	[SerializeField]
	private RectTransform _thanksForPlayingImageRect;

	[SerializeField]
	private CreditsTransitionAnimator _transitionAnimator;

	private float _endOfScroll = 5000f;

	/// <summary>
	/// True while a non-blank countdown is shown; ScrollCredits stops advancing while it is set.
	/// </summary>
	private bool _countingDown;

	private bool _canShowNextGameUi;

	private Graphic[] _countingDownGraphics;

	private Graphic[] _creditsScrollGraphics;

	private List<CreditsCast> _creditsCastNames = new List<CreditsCast>();

	/// <summary>
	/// Pool of role titles that GenerateTitles hands out in order and reshuffles each time it runs
	/// past the end.
	/// </summary>
	private string[] _roles = new string[130]
	{
		"Senescal", "Bruja de la tienda", "Queso duro explosivo", "Jabon antropomorfo", "Presidente de Gumbasia", "Chico en primer plano", "Guitarrista", "Titiritero de caimanes", "El mejor vendedor de hojaldres de queso", "Vendedor de software",
		"Esposa clonada #1", "El duendecillo de primavera", "Profesor de tecnologia", "Un amigo #1", "Cage como Travolta", "Travolta como Cage", "Productor ejecutivo", "Papa con bigote", "Victima de asesinato de plastilina", "Bestia invernal #1",
		"Bestia invernal #2", "Natalia", "Rodrigo", "Mirna", "Tecladista con \"sonido de dragon\"", "Tony, el caballo come cadaveres", "Juanito Calavera", "Ayudante del Sr. Policia Samurai", "Policia Omega (Doble de accion)", "El otro policia de karate",
		"Estupido extraterrestre", "Hombre fingiendo ser Bela Lugosi", "Fabricante de munecas", "Policia olvidadizo #4", "Zombi de rio #2", "Voz del gato Lucas", "Aguila.gif", "Policia de pasillo", "Tipo del retrete", "Organillero",
		"Amigo del organillero #1", "Pie grande suburbano", "Lampara malefica", "Club Escoria MC", "Voz de bebe fantasma", "Victima de estrangulamiento", "Rey Hongo", "Piloto de aves", "Tipo con traje de lobo", "Anciana demonio",
		"Sr. Genio", "Voz del Rey Tirano", "Titere alimentador #1", "Basura", "Tipo de Hollywood", "Victima de la Coca-Cola Light", "Bebe pulpo", "Vendedor de palomitas de maiz", "Sr. Claus", "Sra. Claus",
		"Jack Frost, el hombre de nieve", "Feliz, el computador payaso", "Hombre de las estrellas", "Brooklyn, el emperador del espacio", "Charlie Sheen", "Cristopher", "Daniela", "El payaso Tony", "Conejito helado", "Tornado de tiburones",
		"Cavernicola descongelado", "Cindy, la chica del pantano", "Bebe alce", "Campeon acuatico #2", "Gatito limpio", "La ardilla chillona", "Sr. Bungle", "El monstruo de la basura", "Pavo novio", "Srta. Hipopotamo",
		"Till Lindemann", "Rompedor de tazas de cafe", "Ganador de la rifa de carne", "Bombero Guillermo", "Mujer de seguridad", "El chico de Harlem", "Hombre medidor", "Duende de la limpieza", "Bandido, el mapache", "Jinete de bufalo",
		"Vendedor de hierba", "Gary, el extraterrestre", "Capitan Van Dien", "La tortuga magica", "Silvio Silbato", "Tipo de \"Portal 2\"", "Gitano", "Bozo", "Dama desastrosa", "Gran Gene",
		"Rubia grosera", "Comefuegos", "Bailarina (sin acreditar)", "Comepasteles", "Conductor de ambulancia", "Sr. Phillips Secretario", "Chef de Pamela", "Chucky", "Chica de rojo (sin acreditar)", "Barbero genial",
		"Hasseldorf", "Asistente de Thornburg", "Chica en el aeropuerto", "Hombre que besa", "Rehen (sin acreditar)", "Motorista de puros", "Luis el guardia", "Asistente fornido", "Hombre del futuro", "Jugador tonto",
		"Jugador de frisbee (sin acreditar)", "Imbecil peludo", "Mecenas de cantina", "Varias voces (Voz)", "Mixto", "DJ sin afeitar", "Paciente tembloroso", "Esposa en el auto", "Transeunte", "Hombre en la multitud (no acreditado)"
	};

	/// <summary>
	/// Starts past the end of _roles so the first title request resets the index and shuffles the
	/// pool before any title is read: 10000 + 1 is at least 130, so the index becomes 0 and Shuffle
	/// runs.
	/// </summary>
	private int _rolesIndex = 10000;

	private IVideoPlayerWrapper _loopingVideoPlayer;

	private bool _hasPlayedTransitionVideo;

	private float _originalScrollSpeed;

	private void Awake()
	{
		_uiHolder.SetActive(value: false);
		_creditsScrollGraphics = _creditsScroll.GetComponentsInChildren<Graphic>();
		_countingDownGraphics = new Graphic[2]
		{
			_nextGameCountdownHolder.GetComponent<TMP_Text>(),
			_countdownText
		};
		_originalScrollSpeed = _scrollSpeed;
		// Init hands the animator this component, and Hide keeps the transition hidden until
		// StartTransitionVideo plays it.
		_transitionAnimator.Init(this);
		_transitionAnimator.Hide();
	}

	public void Reset()
	{
		// Only the host owns the shared cast, so only the host clears the room property; the next
		// round then generates fresh titles.
		if (GameDataHelper.Instance.IsHost())
		{
			PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetRoomProperty("credits_ui_cast", null);
		}
		_creditsCastNames.Clear();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		// Any exception from the music or post-processing singletons is swallowed, so the video
		// players are still disposed afterwards.
		try
		{
			Singleton<CreditsMusic>.Instance.FadeOut(0.5f);
			Singleton<WtdPostProcessingCamera>.Instance.Reset();
		}
		catch (Exception)
		{
		}
		DisposeVideoPlayers();
	}

	public void DisposeVideoPlayers()
	{
		DisposeLoopingVideoPlayer();
		DisposeTransitionVideoPlayer();
	}

	private void DisposeLoopingVideoPlayer()
	{
		if (_loopingVideoPlayer != null)
		{
			_loopingVideoPlayer.Dispose();
			_loopingVideoPlayer = null;
		}
	}

	private void DisposeTransitionVideoPlayer()
	{
		_transitionAnimator.Hide();
	}

	public void GenerateCastCreditInfo(List<LeaderboardEntry> entries, bool displayScores = true, bool forceUpdate = false)
	{
		// Clients take the host's cast from the room, and a missing GameDataHelper falls through
		// to the host path. The list is emptied first, so a client with no room or no property
		// shows no cast.
		if (GameDataHelper.Instance != null && !GameDataHelper.Instance.IsHost())
		{
			_creditsCastNames.Clear();
			if (PhotonNetwork.CurrentRoom == null)
			{
				return;
			}
			string text = (string)PhotonNetwork.CurrentRoom.CustomProperties.Get("credits_ui_cast");
			if (text != null)
			{
				_creditsCastNames = JsonHelper.FromJson<CreditsCast>(text).ToList();
			}
		}
		else
		{
			// Keeps the cast that was already generated, so repeated calls during one game show
			// the same roles unless forceUpdate is passed.
			if (_creditsCastNames.Count > 0 && !forceUpdate)
			{
				return;
			}
			_creditsCastNames.Clear();
			// Titles pair with entries by index. With displayScores the first entry is titled "The
			// Winner", so three entries get that title plus the next two from the pool.
			List<string> list = GenerateTitles(entries.Count, displayScores);
			for (int i = 0; i < entries.Count; i++)
			{
				_creditsCastNames.Add(new CreditsCast
				{
					role = list[i],
					name = entries[i].player.name
				});
			}
			if (PunCallbackSingleton<LocalPlayWebGameManager>.Instance != null)
			{
				PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetRoomProperty("credits_ui_cast", JsonHelper.ToJson(_creditsCastNames.ToArray()));
			}
		}
	}

	public void DisplayCredits(List<LeaderboardEntry> entries, float fadeBgTime = 0.3f, bool displayScores = true)
	{
		// Restores everything a previous showing changed, so the credits can be shown again on the
		// same object.
		_scrollSpeed = _originalScrollSpeed;
		_hasPlayedTransitionVideo = false;
		_canShowNextGameUi = false;
		_countingDown = false;
		_creditsScroll.anchoredPosition = Vector2.zero;
		_creditsScrollGraphics.SetAlpha(0f);
		UpdateCountdownText("");
		_playbackTarget.color = Color.white;
		_playbackTarget.SetAlpha(0f);
		_uiHolder.SetActive(value: true);
		base.gameObject.SetActive(value: true);
		// The looping player must exist before the coroutines start, because both of them use it
		// while waiting for preparation.
		SetupLoopingVideoPlayer();
		SetupCast(entries, displayScores);
		StartCoroutine(FadeOnLoopingVideo());
		StartCoroutine(ScrollCredits());
	}

	private void SetupCast(List<LeaderboardEntry> entries, bool displayScores)
	{
		GenerateCastCreditInfo(entries, displayScores);
		// With no cast, the post-cast section moves to the top and the cast block is hidden.
		if (_creditsCastNames == null || _creditsCastNames.Count == 0)
		{
			_postCastRect.anchoredPosition = Vector2.zero;
			_cast.gameObject.SetActive(value: false);
			return;
		}
		// Pushes the post-cast section down by 192 units for each entry after the first: three
		// entries give 384, so its y becomes -884.
		float num = (_creditsCastNames.Count - 1) * 192f;
		_postCastRect.SetYPosition(-500f - num);
		_cast.SetActive(value: true);
		_castNamesText.text = "";
		for (int i = 0; i < _creditsCastNames.Count; i++)
		{
			// Each entry becomes a smaller uppercase role line, a full-size uppercase name line
			// and a blank spacer line.
			_castNamesText.text += "<size=80%>" + _creditsCastNames[i].role.ToUpper() + "</size>\n";
			_castNamesText.text += "<size=100%>" + _creditsCastNames[i].name.ToUpper() + "</size>\n";
			_castNamesText.text += "\n";
		}
	}

	private List<string> GenerateTitles(int number, bool displayingScores)
	{
		List<string> list = new List<string>();
		if (displayingScores)
		{
			list.Add("The Winner");
		}
		// Fills the remaining slots from the pool; a title repeats only after the whole pool has
		// been used and reshuffled.
		while (list.Count < number)
		{
			_rolesIndex++;
			if (_rolesIndex >= _roles.Length)
			{
				_rolesIndex = 0;
				_roles.Shuffle();
			}
			list.Add(_roles[_rolesIndex]);
		}
		return list;
	}

	private IEnumerator FadeOnLoopingVideo()
	{
		_playbackTarget.SetAlpha(0f);
		while (!_loopingVideoPlayer.IsPrepared())
		{
			yield return null;
		}
		_loopingVideoPlayer.Play(_playbackTarget);
		yield return null;
		Singleton<CreditsMusic>.Instance.Play();
		float time = 0.5f;
		float elapsed = 0f;
		// Fades the video in over 0.5 seconds. The last step can give a ratio above 1, which
		// Mathf.Lerp clamps to full opacity.
		while (elapsed <= time)
		{
			elapsed += Time.deltaTime;
			_playbackTarget.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / time));
			yield return null;
		}
		// The next-game UI becomes available only once the credits have scrolled to a y of 900.
		while (_creditsScroll.anchoredPosition.y < 900f)
		{
			yield return null;
		}
		_canShowNextGameUi = true;
	}

	private IEnumerator ScrollCredits()
	{
		// The scroll ends when the thanks image reaches the top. With a thanks y of -1000 and a
		// post-cast y of -884, the end is 1884.
		_endOfScroll = (_thanksForPlayingImageRect.anchoredPosition.y + _postCastRect.anchoredPosition.y) * -1f;
		Vector2 position = Vector2.zero;
		_creditsScroll.anchoredPosition = position;
		_creditsScrollGraphics.SetAlpha(0f);
		// The credits stay invisible until the video is prepared, so they start together with the
		// background.
		while (!_loopingVideoPlayer.IsPrepared())
		{
			yield return null;
		}
		_creditsScrollGraphics.SetAlpha(1f);
		while (position.y <= _endOfScroll)
		{
			// While the countdown runs, the position is frozen, and scrolling resumes from the
			// same value afterwards.
			if (_countingDown)
			{
				yield return null;
				continue;
			}
			position.y += Time.deltaTime * _scrollSpeed;
			// Clamps the last step so the scroll stops exactly at the end instead of overshooting;
			// the assignment after the loop applies it.
			if (position.y > _endOfScroll)
			{
				position.y = _endOfScroll;
				break;
			}
			_creditsScroll.anchoredPosition = position;
			yield return null;
		}
		_creditsScroll.anchoredPosition = position;
	}

	private void SetupTransitionVideoPlayer()
	{
	}

	private void SetupLoopingVideoPlayer()
	{
		if (_loopingVideoPlayer == null)
		{
			_loopingVideoPlayer = base.gameObject.SetupVideoPlayer("RT_Credits_Loop.mp4", "UiVideo", 1920, 1080, true, VideoAspectRatio.FitInside);
			_loopingVideoPlayer.Prepare(null);
		}
	}

	public bool CanShowNextGameUi()
	{
		return _canShowNextGameUi;
	}

	public void UpdateCountdownText(string text)
	{
		_countdownText.text = text;
		// Blank or whitespace text ends the countdown, which shows the scroll again and hides the
		// countdown.
		_countingDown = !string.IsNullOrWhiteSpace(text);
		_creditsScroll.gameObject.SetActive(!_countingDown);
		_nextGameCountdownHolder.gameObject.SetActive(_countingDown);
		if (_countingDown)
		{
			_countingDownGraphics.SetAlpha(1f);
		}
	}

	public void StartTransitionVideo(OnTransitionVideoComplete onComplete)
	{
		_hasPlayedTransitionVideo = true;
		_onTransitionVideoComplete = onComplete;
		SetupTransitionVideoPlayer();
		StartCoroutine(PlayTransitionVideoPlayer());
	}

	public bool HasPlayedTransitionVideo()
	{
		return _hasPlayedTransitionVideo;
	}

	private IEnumerator PlayTransitionVideoPlayer()
	{
		Debug.Log("Credits - PlayTransitionVideo");
		// The looping video is stopped and disposed, so a later DisplayCredits creates a new one.
		_loopingVideoPlayer.Stop();
		DisposeLoopingVideoPlayer();
		_transitionAnimator.Play();
		Singleton<CreditsMusic>.Instance.FadeOut(0.5f);
		_creditsScrollGraphics.SetAlpha(0f);
		_nextGameCountdownHolder.SetActive(value: false);
		yield return null;
		yield return null;
		LocalPlayWebPauseGame.Instance.DisposeVideoPlayers();
		// Also ends FadeOnLoopingVideo, ScrollCredits and this coroutine itself.
		StopAllCoroutines();
	}

	public void TransitionVideoPlayerComplete(IVideoPlayerWrapper vp = null)
	{
		Debug.Log("TransitionVideoComplete");
		_onTransitionVideoComplete?.Invoke();
	}
}
