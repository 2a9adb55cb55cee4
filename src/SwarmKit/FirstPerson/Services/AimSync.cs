/*
 * Provides static helpers that take a PlayerMovementBehaviour and tie the character's aim to the
 * shared first-person state. Aim is set to the look's flat forward vector. The right stick, read
 * through Rewired, turns the look only for controller input types.
 */
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppContent.Scripts.Movement;
using Il2CppContent.Scripts.Zenject.Services.InputManager.Scripts;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.FirstPerson.Services;

/// <summary>
/// Aligne la visée et le stick droit du personnage sur la caméra subjective.
/// </summary>
internal static class AimSync
{
    internal static bool Active => FirstPersonMod.Camera.IsActive;

    internal static Vector3 Forward => FirstPersonMod.Look.FlatForward;

    /// <summary>
    /// Keeps x and z and drops the height. For example, (0.6, 0, 0.8) becomes (0.6, 0.8).
    /// </summary>
    internal static Vector2 Forward2D => new(Forward.x, Forward.z);

    /// <summary>Pose AimDirection vers l'avant de la caméra.</summary>
    internal static void Apply(PlayerMovementBehaviour behaviour)
    {
        // A failed assignment is logged at debug level and swallowed, so the caller carries on.
        try
        {
            behaviour.AimDirection = Forward;
        }
        catch (Exception e)
        {
            SwarmKitLog.Debug($"AimDirection non modifiable : {e.Message}");
        }
    }

    /// <summary>Vrai si le comportement appartient à un joueur distant.</summary>
    internal static bool IsRemote(PlayerMovementBehaviour behaviour)
    {
        return FirstPersonCamera.IsRemote(behaviour.Player);
    }

    internal static void TurnWithStick(PlayerMovementBehaviour behaviour)
    {
        var look = FirstPersonMod.Look;
        // Nothing happens while the cursor is held free, while input is locked, or while time is
        // stopped.
        if (look.CursorHeldFree || behaviour.InputLock || Time.timeScale <= 0f) return;

        var service = behaviour.InputManagerService;
        // Only controller types whose value is above MouseKeyboard drive the look with the stick.
        if (service == null
            || service.CurrentControllerTypeForGameplay
               <= InputManagerService.ControllerType.MouseKeyboard)
            return;

        var rewired = service.RewiredPlayer;
        if (rewired == null) return;

        // The raw axis pair and the unscaled frame time are passed, so the game's time scale does
        // not affect the turn.
        look.TurnWithStick(
            new Vector2(
                rewired.GetAxis(PlayerMovementBehaviour.AimHorizontal),
                rewired.GetAxis(PlayerMovementBehaviour.AimVertical)),
            Time.unscaledDeltaTime);
    }
}
