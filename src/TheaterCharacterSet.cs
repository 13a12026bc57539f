/*
 * Seats up to six non-bot players on stage. Init drops bots, looks up x positions for the player
 * count, and for each active player picks a character from that seat's candidate array. It then
 * positions the character with its name label and records it by player id. UpdateWaiting and
 * PlayerKicked act through that id map. _usedSprites stops two random picks from showing the same
 * sprite, and the two Christmas sprites are offered only at Christmas time.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using TMPro;
using UnityEngine;

public class TheaterCharacterSet : MonoBehaviour
{
    [SerializeField] private GameObject _uiElements;
    [SerializeField] private TheaterCharacter[] _player1PossibleCharacters;
    [SerializeField] private TheaterCharacter[] _player2PossibleCharacters;
    [SerializeField] private TheaterCharacter[] _player3PossibleCharacters;
    [SerializeField] private TheaterCharacter[] _player4PossibleCharacters;
    [SerializeField] private TheaterCharacter[] _player5PossibleCharacters;
    [SerializeField] private TheaterCharacter[] _player6PossibleCharacters;
    [SerializeField] private TMP_Text[] _orderedNameList;
    [SerializeField] private TheaterCharacter _santa;
    [SerializeField] private TheaterCharacter _coily;
    private Dictionary<string, TheaterCharacter> _playerCharacterMap = new Dictionary<string, TheaterCharacter>();
    
    /// <summary>
    /// Seat x offsets by player count, alternating sides outward from the centre. For example, four
    /// players sit at 220, -220, 660 and -660. Counts above six have no entry.
    /// </summary>
    private Dictionary<int, float[]> _characterPositions = new Dictionary<int, float[]>
    {
        {0, new float[1]},
        {1, new float[1]},
        {2, new float[] {220f, -220f}},
        {3, new float[] {0f, -440f, 440f}},
        {4, new float[] {220f, -220f, 660f, -660f}},
        {5, new float[] {0f, -360f, 360f, -720f, 720f}},
        {6, new float[] {160f, -160f, 480f, -480f, 800f, -800f}},
    };
    private const float _oddOffsetAmount = -175f;
    private TheaterCharacter[] _characters;
    private bool _isChristmasTime;
    /// <summary>
    /// Names of sprites already seated, cleared on a full Init.
    /// </summary>
    private List<string> _usedSprites = new List<string>();
    private List<string> _christmasSprites = new List<string>();

    private void Awake()
    {
        _isChristmasTime = Utils.IsChristmasTime();
        // Sprite names are compared rather than character objects, so any candidate showing either
        // of these sprites is treated as Christmas-only.
        _christmasSprites.Add(_santa.GetSprite().name);
        _christmasSprites.Add(_coily.GetSprite().name);
    }
    
    public void Hide()
    {
        _uiElements.gameObject.SetActive(false);
    }

    public void Show()
    {
        _uiElements.gameObject.SetActive(true);
    }

    private void HideAllCharacters()
    {
        if (_characters == null)
        {
            // Includes inactive children, and the result is cached on first use.
            _characters = GetComponentsInChildren<TheaterCharacter>(true);
        }
        foreach (var character in _characters)
        {
            character.gameObject.SetActive(false);
        }
    }

    private TheaterCharacter GetUnusedCharacterForPosition(int playerPosition, PlayerAndColor player)
    {
        TheaterCharacter[] characters;
        switch (playerPosition)
        {
            case 0:
                characters = _player1PossibleCharacters;
                break;
            case 1:
                characters = _player2PossibleCharacters;
                break;
            case 2:
                characters = _player3PossibleCharacters;
                break;
            case 3:
                characters = _player4PossibleCharacters;
                break;
            case 4:
                characters = _player5PossibleCharacters;
                break;
            // Any seat index of 5 or more uses the sixth list.
            default:
                characters = _player6PossibleCharacters;
                break;
        }

        int characterToUse = 0;
        // Use the character index if we've set it
        if (player.characterIndex >= 0 && player.characterIndex < characters.Length)
        {
            characterToUse = player.characterIndex;        
        }
        else
        {
            // Otherwise we will use a random open one
            List<int> random = new List<int>();
            for (int j = 0; j < characters.Length; j++)
            {
                string name = characters[j].GetSprite().name;
                if (_usedSprites.Contains(name))
                {
                    continue;
                }
                if (!_isChristmasTime && _christmasSprites.Contains(name))
                {
                    continue;
                }
                
                random.Add(j);
            }

            // When no candidate is free, index 0 is used.
            if (random.Count > 0)
            {
                characterToUse = random[Random.Range(0, random.Count)];
            }
        }

        // Written back to the player so that later calls take the stored-index branch.
        player.characterIndex = characterToUse;
        TheaterCharacter character = characters[characterToUse];
        _usedSprites.Add(character.GetSprite().name);
        return character;
    }

    public void Init(List<PlayerAndColor> players, bool updateNewPlayersOnly = false)
    {
        if (!updateNewPlayersOnly)
        {
            _playerCharacterMap.Clear();
            _usedSprites.Clear();
            
            // Hide all
            HideAllCharacters();
        }

        // Bots are removed before counting, so they take no seat and don't change the spacing.
        players = players.Where(x => !x.IsRiffBot()).ToList();

        // When there is no entry for the count (more than six players), no seat is filled, but the
        // UI is still shown.
        if (_characterPositions.ContainsKey(players.Count))
        {
            float[] positions = _characterPositions[players.Count];
            for (int i = 0; i < _orderedNameList.Length; i++)
            {
                // Slots past the player count and inactive players get a blank label. An inactive
                // player still counts toward the spacing, which leaves a gap.
                if (i >= players.Count || !players[i].isActive)
                {
                    _orderedNameList[i].text = "";
                    continue;
                }

                // Only do new players if that param is passed; existing ones are just moved to the new spacing
                if (updateNewPlayersOnly && players[i].characterIndex >= 0)
                {
                    if (_playerCharacterMap.TryGetValue(players[i].playerId, out TheaterCharacter existingCharacter))
                    {
                        existingCharacter.SetXPosition(positions[i]);
                        _orderedNameList[i].GetComponent<RectTransform>().SetXPosition(positions[i]);
                    }
                    continue;
                }
                
                // Seat index i picks the candidate array, and the same x goes to both the figure
                // and its label so they line up.
                TheaterCharacter theaterCharacter = GetUnusedCharacterForPosition(i, players[i]);
                theaterCharacter.SetXPosition(positions[i]);
                _orderedNameList[i].GetComponent<RectTransform>().SetXPosition(positions[i]);
                theaterCharacter.UpdatePlayer(players[i], _orderedNameList[i]);
                _playerCharacterMap[players[i].playerId] = theaterCharacter;
            }
        }

        _uiElements.gameObject.SetActive(true);
    }

    public void UpdateWaiting(List<string> waitingOnPlayerIDs, bool playSfx = true)
    {
        foreach (var playerId in _playerCharacterMap.Keys)
        {
            // Characters not in the waiting list sit down, and being back in the list never stands
            // them up again.
            _playerCharacterMap[playerId].UpdateWaiting(waitingOnPlayerIDs.Contains(playerId), playSfx);
        }
    }
    
    public void PlayerKicked(string playerId)
    {
        if (!_playerCharacterMap.ContainsKey(playerId))
        {
            return;
        }

        // The figure is hidden and the mapping removed, so later UpdateWaiting calls skip this
        // player.
        _playerCharacterMap[playerId].KickPlayer();
        _playerCharacterMap.Remove(playerId);
    }
}
