/*
 * Hides the game's bars above the character after the canvas has laid them out, while first
 * person is active and the bars are relocated.
 */
using HarmonyLib;
using Il2CppContent.Scripts.IngameCanvas.Players;

namespace SwarmKit.FirstPerson.Patches;

[HarmonyPatch(typeof(PlayerCanvas), nameof(PlayerCanvas.LateUpdate))]
internal static class CanvasPatch
{
    private static void Postfix(PlayerCanvas __instance)
    {
        if (FirstPersonMod.Camera.IsActive && FirstPersonMod.Hud.Enabled)
            FirstPersonMod.Hud.Hide(__instance);
    }
}
