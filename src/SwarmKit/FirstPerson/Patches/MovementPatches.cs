/*
 * Ties the local character's aim and movement to the first-person look. After the game sets the
 * aim, the right stick turns the look and the aim is put along it. Before the game takes the
 * movement input, the input is turned so that forward runs along the look's heading. Another
 * client's character is left alone.
 */
using HarmonyLib;
using Il2CppContent.Scripts.Movement;
using SwarmKit.FirstPerson.Services;
using UnityEngine;

namespace SwarmKit.FirstPerson.Patches;

[HarmonyPatch(typeof(PlayerMovementBehaviour), nameof(PlayerMovementBehaviour.SetAimDirection))]
internal static class AimPatch
{
    private static void Postfix(PlayerMovementBehaviour __instance)
    {
        if (!AimSync.Active || AimSync.IsRemote(__instance)) return;

        AimSync.TurnWithStick(__instance);
        AimSync.Apply(__instance);
    }
}

[HarmonyPatch(typeof(PlayerMovementBehaviour), nameof(PlayerMovementBehaviour.SetMovementDirection))]
internal static class MovementPatch
{
    private static void Prefix(PlayerMovementBehaviour __instance, ref Vector2 direction)
    {
        if (!AimSync.Active || !FirstPersonMod.CameraRelativeMovement || AimSync.IsRemote(__instance)) return;

        // The input's y runs along the heading and its x along the heading's right. Example: a
        // heading of (1, 0) turns (0, 1) into (1, 0) and (1, 0) into (0, -1).
        Vector2 forward = AimSync.Forward2D;
        var right = new Vector2(forward.y, -forward.x);
        direction = right * direction.x + forward * direction.y;
    }
}
