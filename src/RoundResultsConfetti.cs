/*
 * Exposes an empty ConfettiAnimationComplete callback next to a serialized winner reference.
 */
using UnityEngine;

public class RoundResultsConfetti : MonoBehaviour
{
    [SerializeField] private RoundResultsWinner _winner;
    public void ConfettiAnimationComplete()
    {
    }
}
