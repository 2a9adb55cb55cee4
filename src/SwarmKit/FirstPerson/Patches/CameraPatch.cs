/*
 * Runs the first-person camera after the game's camera has placed itself for the frame, so the
 * view starts from the game's own pose.
 */
using HarmonyLib;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;

namespace SwarmKit.FirstPerson.Patches;

[HarmonyPatch(typeof(PlayerCameraBehaviour), nameof(PlayerCameraBehaviour.LateUpdate))]
internal static class CameraPatch
{
    private static void Postfix(PlayerCameraBehaviour __instance)
    {
        FirstPersonMod.Camera.Apply(__instance);
    }
}
