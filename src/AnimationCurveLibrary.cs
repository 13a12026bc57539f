/*
 * Singleton holding three shared easing curves that are set in the Inspector.
 */
using UnityEngine;

public class AnimationCurveLibrary : Singleton<AnimationCurveLibrary>
{
    [SerializeField] public AnimationCurve easeInAndOut;
    [SerializeField] public AnimationCurve quickToSlow;
    [SerializeField] public AnimationCurve slowToQuick;
}
