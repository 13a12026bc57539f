/*
 * Maps video clip file names to thumbnail sprites assigned in the Inspector. It builds a lookup
 * table once, keyed by each sprite's name plus ".mp4", and both public queries read from that
 * table.
 */
using System.Collections.Generic;
using UnityEngine;

public class VideoClipThumbnailHelper : Singleton<VideoClipThumbnailHelper>
{
    /// <summary>
    /// The key for each sprite comes from its asset name, so a sprite named "intro" answers for the
    /// clip "intro.mp4".
    /// </summary>
    [SerializeField] private Sprite[] _sprites;
    private readonly Dictionary<string, Sprite> _spriteLookup = new Dictionary<string, Sprite>();
    private bool _initialized;

    private void Awake() => Init();

    private void Init()
    {
        // Guard so the table is filled once, whether Awake or an early HasThumbnail call gets here
        // first.
        if (_initialized)
            return;
        foreach (var sprite in _sprites)
            _spriteLookup[sprite.name + ".mp4"] = sprite;
        _initialized = true;
    }

    /// <summary>
    /// Does not call Init, so it reads the table as filled by Awake or an earlier HasThumbnail
    /// call; keys match case-sensitively.
    /// </summary>
    public Sprite GetSpriteForClip(string clipName) => _spriteLookup.GetOrElse(clipName);

    public bool HasThumbnail(string clipName)
    {
        // Builds the table on demand, so this works even when called before this component's
        // Awake.
        Init();
        return _spriteLookup.ContainsKey(clipName);
    }
}
