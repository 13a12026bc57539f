/*
 * Scene test harness: hides the game-mode selection, resets the hub UI, then after 2 seconds fades
 * in the overlay and shows the tape selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameSelectionTestManager : MonoBehaviour
{
    private GameModeSelection _gameModeSelection;


    // Start is called before the first frame update
    void Start()
    {
        _gameModeSelection = FindObjectOfType<GameModeSelection>();
        _gameModeSelection.gameObject.SetActive(false);
        StartCoroutine(Test());
    }

    IEnumerator Test()
    {
        Singleton<LivingRoomUi>.Instance.ResetToMainHub();
        yield return Yielders.Get(2.0f);
        
        Singleton<LivingRoomUi>.Instance.FadeOnOverlay(0.5f);
        _gameModeSelection.gameObject.SetActive(true);
        _gameModeSelection.ShowTapes();
    }
}
