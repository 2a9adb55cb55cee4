/*
 * The scene that the host builds in place of the game's: a main camera, a local player with a
 * skinned mesh whose bones include a head, the game's top-down camera behaviour on it, its movement
 * behaviour with dashes and a mouse-and-keyboard input service, its bar canvas, and an I2 source in
 * English, French and German. Destroy takes it out of the scene again.
 */
using Il2CppContent.Scripts.IngameCanvas.Players;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppContent.Scripts.Movement;
using Il2CppContent.Scripts.Zenject.Services.InputManager.Scripts;
using Il2CppI2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example;

/// <summary>
/// Host.Step drives three of these objects each frame: Movement gets the input, then
/// CameraBehaviour and Canvas get their LateUpdate, in that order.
/// </summary>
public sealed class StandInScene
{
    public readonly Camera Camera;
    public readonly Player Player;
    public readonly SkinnedMeshRenderer Mesh;
    public readonly Transform Head;
    public readonly PlayerCameraBehaviour CameraBehaviour;
    public readonly PlayerMovementBehaviour Movement;
    public readonly PlayerCanvas Canvas;
    public readonly Transform BarGroup;
    public readonly LanguageSourceData Source;

    public StandInScene()
    {
        Camera = new GameObject("Main Camera").AddComponent<Camera>();
        Camera.fieldOfView = 40f;

        Player = new GameObject("Player").AddComponent<Player>();
        // The feet are at y 0, so eye heights measured on this player equal heights above the
        // feet.
        Player.transform.position = new Vector3(2f, 0f, 3f);
        Mesh = Child("Model", Player.transform).gameObject.AddComponent<SkinnedMeshRenderer>();
        // The mesh's top is at y 1.8, so without a head bone the estimated eye would be 1.8 - 0.18
        // = 1.62 above the feet.
        Mesh.bounds = new Bounds(new Vector3(2f, 0.9f, 3f), new Vector3(1f, 1.8f, 1f));
        // The name contains "head" in any case, so HeadAboveFeet picks this bone and not the spine
        // listed before it.
        Head = Child("Bip01 Head", Mesh.transform);
        // Child placed the head at the mesh's position, so it is moved here: the eye is measured
        // 1.6 above the feet.
        Head.position = new Vector3(2f, 1.6f, 3.1f);
        Mesh.bones = [Child("Bip01 Spine", Mesh.transform), Head];

        // The game's camera behaviour moves Camera to 12 above and 8 behind the player, at (2, 12,
        // -5), looking down at it.
        CameraBehaviour = new GameObject("Player Camera").AddComponent<PlayerCameraBehaviour>();
        CameraBehaviour.Target = Player;
        CameraBehaviour.MainCamera = Camera;

        Movement = Player.gameObject.AddComponent<PlayerMovementBehaviour>();
        Movement.Player = Player;
        Movement.DashAmount = 3;
        Movement.DashCooldown = 2f;
        // The Rewired player starts with no axes, so each GetAxis call returns 0 until the host
        // sets one.
        Movement.InputManagerService = new InputManagerService
        {
            CurrentControllerTypeForGameplay = InputManagerService.ControllerType.MouseKeyboard,
            RewiredPlayer = new Il2CppRewired.Player(),
        };

        Canvas = new GameObject("Player Canvas").AddComponent<PlayerCanvas>();
        BarGroup = Child("Bars", Canvas.transform);
        Canvas.healthFill = Child("Health Fill", BarGroup).gameObject.AddComponent<Image>();
        Canvas.dashElement = Child("Dashes", BarGroup).gameObject.AddComponent<DashElement>();
        Canvas.dashElement.dashImage = Child("Dash Icon", Canvas.dashElement.transform).gameObject.AddComponent<Image>();
        Canvas.dashElement.dashImage.sprite = Sprite.Create(new Texture2D(64, 64) { name = "dash" },
            new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));

        Source = new LanguageSourceData();
        foreach (var language in new[] { "English", "French", "German" })
            Source.mLanguages.Add(new LanguageData { Name = language });
        // Sources is cleared first so that a source from an earlier scene doesn't stay alongside
        // this one.
        LocalizationManager.Sources.Clear();
        LocalizationManager.Sources.Add(Source);
    }

    public void Destroy()
    {
        // Destroying these four roots also takes their children, and Movement goes with the
        // Player's object.
        foreach (var root in new Component[] { Camera, Player, CameraBehaviour, Canvas })
            Object.Destroy(root.gameObject);
        LocalizationManager.Sources.Clear();
    }

    private static Transform Child(string name, Transform parent)
    {
        var child = new GameObject(name).transform;
        child.parent = parent;
        // The child starts at its parent's world position.
        child.position = parent.position;
        return child;
    }
}
