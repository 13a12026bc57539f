// Stand-in for the SteamManager helper script (Steamworks.NET's usual scene component): Initialized tells whether the
// Steam API is up, starting the Steamworks stand-in on first use.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => SteamAPI.IsInitialized || SteamAPI.Init();
}
