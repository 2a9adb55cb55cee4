/*
 * The host's part, as MelonLoader and the game play it: it creates the mod named by its assembly's
 * MelonInfo, applies the assembly's Harmony patches once, initializes the mod and loads the scene.
 * Step then runs frames at 60 fps in the game's order: clocks, the mod's update, the player's
 * movement and aim input, the LateUpdates, and OnGUI for a layout and a repaint event.
 */
using System.Reflection;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

namespace Example;

public sealed class Host
{
    public const float FrameTime = 1f / 60f;
    private static bool _patched;

    public readonly StandInScene Scene;
    public readonly MelonMod Mod;
    /// <summary>Movement and aim input that the game hands its player each frame.</summary>
    public Vector2 Move;
    public Vector2 Aim = new(0f, 1f);

    public Host()
    {
        Time.time = Time.unscaledTime = 0f;
        Time.timeScale = 1f;
        Input.Axes["Mouse X"] = Input.Axes["Mouse Y"] = 0f;
        Scene = new StandInScene();

        var assembly = Assembly.Load("SwarmKit.FirstPerson");
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        if (!_patched)
        {
            new Harmony(info.Name).PatchAll(assembly);
            _patched = true;
        }
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        Mod.OnInitializeMelon();
        Mod.OnSceneWasLoaded(1, "Adventure");
    }

    public void Step(int frames = 1)
    {
        for (var i = 0; i < frames; i++)
        {
            Time.frameCount++;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;

            Mod.OnUpdate();
            Scene.Movement.SetMovementDirection(Move);
            Scene.Movement.SetAimDirection(Aim);
            Scene.CameraBehaviour.LateUpdate();
            Scene.Canvas.LateUpdate();

            GUI.Drawn.Clear();
            foreach (var type in new[] { EventType.Layout, EventType.Repaint })
            {
                Event.current.type = type;
                Mod.OnGUI();
            }
            Input.KeysDown.Clear();
        }
    }

    /// <summary>Ends the session as MelonLoader does, and takes the scene away.</summary>
    public void Quit()
    {
        Mod.OnDeinitializeMelon();
        Scene.Destroy();
    }
}
