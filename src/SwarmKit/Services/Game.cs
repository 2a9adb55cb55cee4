/*
 * Reads the state of the game from its scene: the local player, whether the game is in coop, and
 * whether a run is going on.
 */
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppMultiplayer.Scripts.Instances;
using Object = UnityEngine.Object;

namespace SwarmKit.Services;

public static class Game
{
    /// <summary>
    /// The first player in the scene that isn't another client's, or null when there is none.
    /// </summary>
    public static Player LocalPlayer
        => Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.TryCast<CoopPlayer>() is not { IsLocalPlayer: false });

    /// <summary>True when a coop player is in the scene.</summary>
    public static bool IsCoop => Object.FindObjectsOfType<CoopPlayer>().Length > 0;

    /// <summary>A run goes on while there is a local player.</summary>
    public static bool IsRunning => LocalPlayer != null;
}
