/*
 * Internal contract for device sleep: paired prevent and allow requests, plus activity reports
 * that restart the idle timer. Warning 618, for obsolete members, is suppressed here.
 */
using UnityEngine;

#pragma warning disable 618

internal interface IScreenDimmingManager {
    /// <summary>
    /// Request that screen dimming / sleeping be disabled
    /// </summary>
    void PreventSleep();

    /// <summary>
    /// Request that screen dimming / sleeping be allowed
    /// </summary>
    void AllowSleep();

    /// <summary>
    /// Reports to the device that we are actively doing something, and we should
    /// reset the timer
    /// </summary>
    void ReportUserActivity();
}
