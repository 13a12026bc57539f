/*
 * Shows short-lived connect and disconnect messages for remote players in a fixed set of text
 * slots. A join or leave replaces any earlier message for the same player and sets the new one to
 * expire five seconds later. Update drops expired entries each frame and redraws, filling slots in
 * list order and hiding the unused ones.
 */
using System.Linq;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

public class RemoteViewerInfoUi : Singleton<RemoteViewerInfoUi>
{
    /// <summary>
    /// Oldest message first; it holds at most one entry per player id, because each add first
    /// removes that player's earlier entry.
    /// </summary>
    private List<RemoteViewerInfo> _currentInfo = new List<RemoteViewerInfo>();
    [SerializeField] private RemoteViewerInfoUiDisplayText[] _displayText;

    private void Awake()
    {
        Clear();
    }

    private void Update()
    {
        // The frame that emptied the list already hid every slot, so later frames skip the redraw.
        if (_currentInfo.Count == 0)
        {
            return;
        }

        _currentInfo = _currentInfo.Where(x => x.removeTime > Time.time).ToList();
        
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        for (int index = 0; index < _displayText.Length; index++)
        {
            // Messages beyond the number of slots are kept but not shown until earlier ones
            // expire.
            if (_currentInfo.Count > index)
            {
                _displayText[index].UpdateDisplay(_currentInfo[index].text);
            }
            else
            {
                _displayText[index].gameObject.SetActive(false);
            }
        }
    }

    public void Clear()
    {
        _currentInfo.Clear();
        UpdateDisplay();
    }
    
    public void RemotePlayerJoined(Player player)
    {
        string playerId = player.GetInternalPlayerID();
        // Removing first means a quick leave and rejoin shows only the newest status, moved to the
        // end of the list.
        RemoveInfoForPlayerId(playerId);
        
        _currentInfo.Add(new RemoteViewerInfo()
        {
            playerId = playerId,
            text = player.GetVoiceDisplayName() + " Connected",
            removeTime = Time.time + 5f
        });
    }
    
    public void RemotePlayerLeft(Player player)
    {
        string playerId = player.GetInternalPlayerID();

        RemoveInfoForPlayerId(playerId);
        
        _currentInfo.Add(new RemoteViewerInfo()
        {
            playerId = playerId,
            text = player.GetVoiceDisplayName() + " Disconnected",
            removeTime = Time.time + 5f
        });
    }

    private void RemoveInfoForPlayerId(string playerId)
    {
        _currentInfo = _currentInfo.Where(x => x.playerId != playerId).ToList();
    }
    
    private struct RemoteViewerInfo
    {
        public string playerId;
        public string text;
        public float removeTime;
    }
}
