/*
 * Holds the shared look, camera, HUD and marker objects and routes game lifecycle hooks into them.
 * It draws the HUD during OnGUI, handles the session toggle, and clamps each preference into the
 * range those objects receive. Diagnostics are forwarded only when the optional run logger exists.
 */
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using MelonLoader;
using SwarmKit.FirstPerson.Models;
using SwarmKit.FirstPerson.Services;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SwarmKit.FirstPerson;

public sealed partial class FirstPersonMod : SwarmKitMod
{
    internal static MouseLook Look { get; } = new();
    /// <summary>
    /// Static initializers run in declaration order, so Look exists before it is passed to the
    /// camera.
    /// </summary>
    internal static FirstPersonCamera Camera { get; } = new(Look);
    internal static FirstPersonHud Hud { get; } = new();
    private static GroundMarkers Markers { get; } = new();

    public override void OnGUI()
    {
        // The HUD and markers are drawn only while first person is actually active, not merely
        // requested.
        if (!Camera.IsActive) return;

        Hud.Draw();
        Markers.Draw(Camera.LastCamera);
    }

    private KeyCode ToggleKey()
    {
        // A null entry falls back to "F6". Parsing ignores case, so "f7" gives F7, and an unknown
        // name such as "foo" gives F6.
        var text = _toggleKey?.Value ?? "F6";
        return Enum.TryParse<KeyCode>(text, ignoreCase: true, out var key)
            ? key : KeyCode.F6;
    }

    // Tant que la vue demandée n'est pas active, journalise l'état toutes
    // les 5 s, un nombre limité de fois.
    private void Diagnose()
    {
        if (!_wantView || Camera.IsActive || _diagnosticsLeft <= 0) return;
        // Unscaled time keeps the 5 s spacing running during pauses. Because _lastDiagnostic
        // starts at 0, the first line appears once unscaledTime reaches 5 s.
        if (Time.unscaledTime - _lastDiagnostic < 5f) return;

        _lastDiagnostic = Time.unscaledTime;
        _diagnosticsLeft--;
        LoggerInstance.Msg($"Vue subjective en attente : {Camera.Describe()}.");
    }

    private void Announce()
    {
        // This logs only on a change between inactive and active, not on every frame.
        if (Camera.IsActive == _wasActive) return;
        _wasActive = Camera.IsActive;

        if (_wasActive)
        {
            // EnsureSource is called before SourceName is read into the message.
            Look.EnsureSource();
            var transition = Camera.TransitionDuration > 0
                ? $", mouvement de {Camera.TransitionDuration:0.##} s" : "";
            LoggerInstance.Msg($"Vue subjective activée (souris : {Look.SourceName}{transition}).");
            return;
        }

        LoggerInstance.Msg("Retour à la vue normale.");
        Hud.Restore();
    }
    protected override void OnPlayerSpawned(Player player)
    {
        // Each spawn resets the request to Enabled, which discards any toggle from the previous
        // run.
        _wantView = _enabled?.Value ?? false;

        _diagnostics?.FrameworkEvent("PlayerSpawned");
        _diagnostics?.Subscribe();
    }

    protected override void OnGamePaused()
    {
        // Holding the cursor free makes OnModUpdate skip Look.Update while the camera stays
        // active.
        Look.HoldCursorFree();
        _diagnostics?.FrameworkEvent("GamePaused → curseur rendu");
    }

    protected override void OnGameResumed()
    {
        Look.ResumeCursorCapture();
        _diagnostics?.FrameworkEvent("GameResumed → curseur repris");
    }

    protected override void OnPlayerDied(Player player)
    {
        _diagnostics?.FrameworkEvent("PlayerDied");
    }

    protected override void OnRunEnded()
    {
        _diagnostics?.FrameworkEvent("RunEnded");
    }

    protected override void OnPlayerDespawned(Player player)
    {
        _diagnostics?.FrameworkEvent("PlayerDespawned");
    }

    protected override void OnSceneUnloaded(Scene scene)
    {
        // Unloading deactivates the camera. Loading the next scene then calls Invalidate and
        // Forget on the camera, HUD and markers.
        Camera.Deactivate();
    }

    protected override void OnSceneLoaded(Scene scene)
    {
        Camera.Invalidate();
        Hud.Forget();
        Markers.Forget();
    }

    protected override void OnModShutdown()
    {
        // Clearing the request first means that any later update has nothing that would turn the
        // camera back on.
        _wantView = false;
        Camera.Deactivate();
        Look.ReleaseCursor();
        _diagnostics?.Dispose();
    }

    private void Toggle()
    {
        // Only the session request changes, and the Enabled preference is never written.
        // ApplySettings keeps this value until Enabled changes or the player spawns again.
        _wantView = !_wantView;
        LoggerInstance.Msg($"Vue subjective : {(_wantView ? "demandée" : "retirée")} "
                         + $"(préférence inchangée : {(_enabled?.Value == true ? "auto" : "manuelle")}).");

        if (!_wantView) return;

        // Raises the remaining waiting logs to at least 6, about 30 s. For example, 0 becomes 6,
        // while 10 stays 10.
        _diagnosticsLeft = Math.Max(_diagnosticsLeft, 6);
        // Setting this immediately lets Describe report the new request before the next update.
        Camera.Enabled = true;
        LoggerInstance.Msg($"État : {Camera.Describe()}.");
    }

    private float ClampDelay(MelonPreferences_Entry<float> entry, string name)
    {
        // A null entry gives 3. A value of 1.5 warns once and returns 3. A value of 4 is returned
        // as is and clears the warning.
        var value = entry?.Value ?? MinDelay;
        if (value >= MinDelay)
        {
            _delayWarnings.Remove(name);
            return value;
        }

        if (_delayWarnings.Add(name))
            LoggerInstance.Warning($"{name} = {value:0.##} s est en dessous du minimum "
                                 + $"({MinDelay:0.##} s) : en dessous, le personnage reste figé "
                                 + "après la bascule. Valeur relevée au minimum.");
        return MinDelay;
    }

    private void ApplySettings()
    {
        var auto = _enabled?.Value ?? false;
        // The request is overwritten only when Enabled changes. Switching Enabled on mid-run
        // therefore requests first person at once, while a toggle survives otherwise.
        if (auto != _lastAuto)
        {
            _lastAuto = auto;
            _wantView = auto;
        }

        Camera.View = _view?.Value ?? CameraView.Temtem;
        Camera.EyeOffset = _eyeOffset?.Value ?? 0f;
        Camera.ForwardOffset = _forwardOffset?.Value ?? 0.35f;
        // The field of view is clamped to 30–140 degrees, so a setting of 200 gives 140.
        Camera.FieldOfView = Mathf.Clamp(_fieldOfView?.Value ?? 80f, 30f, 140f);
        Camera.HidePlayerModel = _hideModel?.Value ?? true;
        Camera.ActivationDelay = ClampDelay(_activationDelay, "ActivationDelay");
        Camera.ReviveDelay = ClampDelay(_reviveDelay, "ReviveDelay");
        // A duration of 0 means an instant switch, and Announce mentions the movement only when
        // the duration is above 0. Otherwise the duration is clamped to 0.05–10 s.
        Camera.TransitionDuration = (_smoothTransition?.Value ?? false)
            ? Mathf.Clamp(_transitionDuration?.Value ?? 0.5f, 0.05f, 10f)
            : 0f;

        // Sensitivity is kept within 0.1–20 and stick speed within 10–720 degrees per second.
        Look.Sensitivity = Mathf.Clamp(_sensitivity?.Value ?? 2.5f, 0.1f, 20f);
        Look.StickSpeed = Mathf.Clamp(_stickSpeed?.Value ?? 150f, 10f, 720f);
        Look.InvertY = _invertY?.Value ?? false;
        Look.LockCursor = _lockCursor?.Value ?? true;
        CameraRelativeMovement = _relativeMovement?.Value ?? true;

        Hud.Enabled = _relocateHud?.Value ?? true;
        Hud.Scale = Mathf.Clamp(_hudScale?.Value ?? 1f, 0.3f, 4f);
    }
}
