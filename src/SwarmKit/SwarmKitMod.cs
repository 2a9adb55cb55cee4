/*
 * Base of the SwarmKit mods. It turns MelonLoader's callbacks into the game's lifecycle hooks that a
 * mod overrides. Each frame first raises the changes read from Game since the last frame, each once
 * (local player spawned, despawned or dead, run ended, game paused or resumed), then OnModUpdate.
 * Each loaded scene raises OnSceneLoaded and then OnGameReady, so that work waiting on the game's
 * services can be retried on every scene.
 */
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using MelonLoader;
using SwarmKit.Services;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SwarmKit;

public abstract class SwarmKitMod : MelonMod
{
    /// <summary>
    /// Local player, dead state, run state and pause as seen on the previous frame.
    /// </summary>
    private Player _player;
    private bool _dead;
    private bool _running;
    private bool _paused;

    protected virtual void OnModInitialize() { }
    protected virtual void OnGameReady() { }
    protected virtual void OnModUpdate() { }
    protected virtual void OnPlayerSpawned(Player player) { }
    protected virtual void OnPlayerDespawned(Player player) { }
    protected virtual void OnPlayerDied(Player player) { }
    protected virtual void OnRunEnded() { }
    protected virtual void OnGamePaused() { }
    protected virtual void OnGameResumed() { }
    protected virtual void OnSceneLoaded(Scene scene) { }
    protected virtual void OnSceneUnloaded(Scene scene) { }
    protected virtual void OnModShutdown() { }

    public override void OnInitializeMelon() => OnModInitialize();

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        OnSceneLoaded(SceneManager.GetSceneByName(sceneName));
        OnGameReady();
    }

    public override void OnSceneWasUnloaded(int buildIndex, string sceneName)
        => OnSceneUnloaded(SceneManager.GetSceneByName(sceneName));

    public override void OnDeinitializeMelon() => OnModShutdown();

    public override void OnUpdate()
    {
        // A new or changed local player despawns the old one first; a player that is gone only
        // despawns.
        Player player = Game.LocalPlayer;
        if (!ReferenceEquals(player, _player))
        {
            if (_player is not null) OnPlayerDespawned(_player);
            _player = player;
            _dead = false;
            if (player != null) OnPlayerSpawned(player);
        }

        bool dead = player != null && player.IsDead;
        if (dead && !_dead) OnPlayerDied(player);
        _dead = dead;

        // Game.IsRunning's rule, on the player read above, so the scene is searched once a frame.
        bool running = player != null;
        if (_running && !running) OnRunEnded();
        _running = running;

        // The pause starts when time stops during a run, and ends when time runs again.
        if (!_paused && running && Time.timeScale == 0f)
        {
            _paused = true;
            OnGamePaused();
        }
        else if (_paused && Time.timeScale != 0f)
        {
            _paused = false;
            OnGameResumed();
        }

        OnModUpdate();
    }
}
