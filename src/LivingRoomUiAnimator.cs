/*
 * Forwards animation start and end notifications to the LivingRoomUi singleton, which runs its
 * stored callbacks.
 */
using UnityEngine;

public class LivingRoomUiAnimator : MonoBehaviour
{
    public void AnimationStarted()
    {
        Singleton<LivingRoomUi>.Instance.AnimationStarted();
    }

    public void AnimationEnded()
    {
        Singleton<LivingRoomUi>.Instance.AnimationEnded();
    }
}
