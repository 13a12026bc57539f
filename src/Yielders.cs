/*
 * Hands out one shared WaitForSeconds per duration, so coroutines that wait the same time again
 * and again do not allocate a new wait object each time.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    private static readonly Dictionary<float, WaitForSeconds> _waitForSeconds = new Dictionary<float, WaitForSeconds>();

    /// <summary>
    /// The first call for a duration makes its wait object; later calls return the same one.
    /// </summary>
    public static WaitForSeconds Get(float seconds)
    {
        WaitForSeconds wait;
        if (!_waitForSeconds.TryGetValue(seconds, out wait))
        {
            wait = new WaitForSeconds(seconds);
            _waitForSeconds[seconds] = wait;
        }
        return wait;
    }
}
