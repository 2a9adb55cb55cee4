/*
 * Stand-in for the game's Il2Cpp types, with Rewired's player: plain replacements with the members
 * the mod calls, in the namespaces the game gives them. The four methods the mod patches are kept
 * from inlining so that Harmony can patch them. The camera behaviour's LateUpdate does what the
 * game's top-down camera does: it stands above and behind its target and looks down on it.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppContent.Scripts.Instances.Entities.Allies.Players
{
    public class Player : MonoBehaviour
    {
        public float MaxHealth = 100f;
        public float CurrentHealth = 100f;
        public bool IsDead;
        public bool IsEvolving;

        /// <summary>The middle of the character, half a unit above its feet.</summary>
        public Vector3 ScaledMidPosition => transform.position + Vector3.up * 0.5f;
    }

    public sealed class PlayerCameraBehaviour : MonoBehaviour
    {
        public Player Target;
        public Camera MainCamera;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LateUpdate()
        {
            if (Target == null || MainCamera == null) return;
            Vector3 target = Target.transform.position;
            Vector3 position = target + new Vector3(0f, 12f, -8f);
            MainCamera.transform.SetPositionAndRotation(position,
                Quaternion.LookRotation(target - position, Vector3.up));
        }
    }
}

namespace Il2CppMultiplayer.Scripts.Instances
{
    public sealed class CoopPlayer : Il2CppContent.Scripts.Instances.Entities.Allies.Players.Player
    {
        public bool IsLocalPlayer = true;
        public bool IsGhostMode;
    }
}

namespace Il2CppRewired
{
    /// <summary>Rewired's player: action axes, set by the host.</summary>
    public sealed class Player
    {
        public readonly Dictionary<string, float> Axes = new();

        public float GetAxis(string actionName) => Axes.TryGetValue(actionName, out var value) ? value : 0f;
    }
}

namespace Il2CppContent.Scripts.Zenject.Services.InputManager.Scripts
{
    public sealed class InputManagerService
    {
        public enum ControllerType { MouseKeyboard, Xbox, PlayStation, Switch }

        public ControllerType CurrentControllerTypeForGameplay;
        public Il2CppRewired.Player RewiredPlayer;
    }
}

namespace Il2CppContent.Scripts.Movement
{
    using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
    using Il2CppContent.Scripts.Zenject.Services.InputManager.Scripts;

    public sealed class PlayerMovementBehaviour : MonoBehaviour
    {
        public const string AimHorizontal = "AimHorizontal";
        public const string AimVertical = "AimVertical";

        public Player Player;
        public Vector3 AimDirection;
        public Vector2 MovementDirection;
        public bool InputLock;
        public InputManagerService InputManagerService;
        public int DashAmount;
        public int DashedAmount;
        public bool CanDash = true;
        public bool _isDashing;
        public float DashCooldown;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAimDirection(Vector2 direction)
        {
            AimDirection = new Vector3(direction.x, 0f, direction.y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMovementDirection(Vector2 direction)
        {
            MovementDirection = direction;
        }
    }
}

namespace Il2CppContent.Scripts.IngameCanvas.Players
{
    public sealed class DashElement : MonoBehaviour
    {
        public Image dashImage;
    }

    public sealed class PlayerCanvas : MonoBehaviour
    {
        public Image healthFill;
        public DashElement dashElement;

        /// <summary>The game lays out the bars above its player here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LateUpdate() { }
    }
}
