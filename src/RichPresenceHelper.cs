/*
 * Keeps static rich-presence state: UpdatePresence records the time once 60 seconds have passed,
 * and GetNextPresence cycles through a list, calling Shuffle each time it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RichPresenceHelper {
    /// <summary>
    /// Starting above the list size makes the first call wrap to 0.
    /// </summary>
    private static int _index = 1000;
    private static float _lastUpdate = -1000;

    public static void UpdatePresence() {
        if (Math.Abs(
                Time.time -
                _lastUpdate) <
            60f) {
            return;
        }

        _lastUpdate = Time.time;
    }


    private static string GetNextPresence(List<string> strings) {
        _index++;

        if (_index >= strings.Count) {
            _index = 0;
            strings.Shuffle();
        }

        return strings[_index];
    }
}
