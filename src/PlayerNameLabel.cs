/*
 * Shows the local Photon player's nickname in a child text label and refreshes it every frame.
 */
using TMPro;
using UnityEngine;

public class PlayerNameLabel : MonoBehaviour
{
    private TMP_Text _label;
        
    private void Awake()
    {
        _label = GetComponentInChildren<TMP_Text>();
    }

    private void Update()
    {
        _label.text = Photon.Pun.PhotonNetwork.LocalPlayer.NickName;
    }
}
