/*
 * Spawns fireworks in a loop while enabled, walking the spawn points in order and picking a random
 * prefab each time. Colours are handed out round-robin, and the palette is reshuffled after each
 * full pass. A looping fireworks sound starts with the loop. StopSpawning either fades it over two
 * seconds or stops it at once, and disabling the object stops it immediately. Clearing _enabled
 * ends the loop after its current wait.
 */
using System.Collections;
using UnityEngine;

public class RoundResultsFireworksSpawner : MonoBehaviour
{
    [SerializeField] private Transform[] _firewordPrefabs;
    [SerializeField] private Color[] _colors;
    [SerializeField] private RectTransform[] _spawnPoints;

    [SerializeField] private float _randomOffsetX;
    [SerializeField] private float _randomOffsetY;

    [SerializeField] private float _timeBetweenSpawns;

    private bool _enabled;
    private int _spawnIndex;
    private int _colorIndex;
    
    private AudioSource _sfxAudioSource;
    
    public void StartSpawning()
    {
        _enabled = true;
        StartCoroutine(SpawnFireworks());
    }

    public void StopSpawning(bool fadeAudio = true)
    {
        if (_sfxAudioSource != null)
        {
            if (fadeAudio)
            {
                StartCoroutine(FadeAudio());
            }
            else
            {
                DisposeAudioSource();
            }
        }

        _enabled = false;
    }

    private void DisposeAudioSource()
    {
        if (_sfxAudioSource != null)
        {
            _sfxAudioSource.Stop();
            _sfxAudioSource = null;
        }
    }

    private IEnumerator FadeAudio(float time = 2)
    {
        // Keeping the source in a local means that, if spawning restarts and replaces
        // _sfxAudioSource mid-fade, only this faded source is stopped and the new one keeps
        // playing.
        var source = _sfxAudioSource;
        float startVolume = source.volume;
        float elapsed = 0;
        while(elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            source.volume = Mathf.Lerp(startVolume, 0, elapsed / time);
            yield return null;
        }

        // DisposeAudioSource is only used when this source is still current, so a newer field
        // value is not cleared.
        if (_sfxAudioSource == source)
        {
            DisposeAudioSource();
        }
        else
        {
            source.Stop();
        }
    }
    
    private void OnDisable()
    {
        StopSpawning(false);
    }

    private IEnumerator SpawnFireworks()
    {
        _sfxAudioSource = AudioManager.Instance.PlayFireworks();
        _sfxAudioSource.volume = 0.5f;
        _sfxAudioSource.loop = true;

        while (_enabled)
        {
            var prefab = _firewordPrefabs[Random.Range(0, _firewordPrefabs.Length)];
            // The index advances before use, so the first firework goes to point 1, or to point 0
            // when there is only one point.
            _spawnIndex++;
            if (_spawnIndex >= _spawnPoints.Length) _spawnIndex = 0;
            var point = _spawnPoints[_spawnIndex];

            // The offset is local to the spawn point, because the firework is parented to it and
            // Setup writes its anchoredPosition.
            var position = Vector3.zero;
            position.x += Random.Range(_randomOffsetX * -1, _randomOffsetX);
            position.y += Random.Range(_randomOffsetY * -1, _randomOffsetY);
            var fireworks = Instantiate(prefab, point.transform).GetComponent<RoundResultsFireworks>();
            fireworks.Setup(position);
            if (fireworks.CanSetColor())
            {
                // Also pre-incremented: colours start at index 1, and wrapping to 0 shuffles the
                // palette first, so each pass uses a fresh order.
                _colorIndex++;
                if (_colorIndex >= _colors.Length)
                {
                    _colorIndex = 0;
                    _colors.Shuffle();
                }

                fireworks.SetColor(_colors[_colorIndex]);
            }

            yield return Yielders.Get(_timeBetweenSpawns);
        }
    }
}
