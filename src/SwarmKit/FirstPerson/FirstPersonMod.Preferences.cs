/*
 * Builds the first-person preference category at startup and checks once, when the game is ready,
 * that the four Harmony targets exist and carry patches. It also runs the per-frame loop. That
 * loop reads the toggle key, pushes clamped settings into the shared camera, look and HUD objects
 * through ApplySettings, and copies the session request into Camera.Enabled. _wantView is the
 * shared state. The Enabled entry seeds it, the toggle key flips it, and the camera follows it on
 * every frame.
 */
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using MelonLoader;
using SwarmKit.FirstPerson.Models;
using UnityEngine;

namespace SwarmKit.FirstPerson;

public sealed partial class FirstPersonMod : SwarmKitMod
{
    /// <summary>Delay minimum imposé : en dessous, le personnage reste figé.</summary>
    private const float MinDelay = 3f;
    /// <summary>
    /// Holds the names of delay settings that are below the minimum and have already been warned
    /// about. This keeps the warning from repeating on every frame. ClampDelay removes a name once
    /// its value is back at or above the minimum, so a later drop warns again.
    /// </summary>
    private readonly HashSet<string> _delayWarnings = new(StringComparer.Ordinal);

    private MelonPreferences_Entry<bool> _enabled;
    private MelonPreferences_Entry<CameraView> _view;
    private MelonPreferences_Entry<float> _eyeOffset;
    private MelonPreferences_Entry<float> _forwardOffset;
    private MelonPreferences_Entry<float> _fieldOfView;
    private MelonPreferences_Entry<float> _sensitivity;
    private MelonPreferences_Entry<float> _stickSpeed;
    private MelonPreferences_Entry<bool> _invertY;
    private MelonPreferences_Entry<bool> _lockCursor;
    private MelonPreferences_Entry<bool> _relativeMovement;
    private MelonPreferences_Entry<bool> _hideModel;
    private MelonPreferences_Entry<float> _activationDelay;
    private MelonPreferences_Entry<float> _reviveDelay;
    private MelonPreferences_Entry<bool> _smoothTransition;
    private MelonPreferences_Entry<float> _transitionDuration;
    private MelonPreferences_Entry<string> _toggleKey;
    private MelonPreferences_Entry<bool> _relocateHud;
    private MelonPreferences_Entry<float> _hudScale;
    private MelonPreferences_Entry<bool> _logRunEvents;
    private Services.RunDiagnostics _diagnostics;
    /// <summary>
    /// Holds the session request for first person. It is reset from Enabled on each spawn and
    /// whenever Enabled changes, flipped by Toggle, and cleared on shutdown.
    /// </summary>
    private bool _wantView;
    /// <summary>
    /// Starts false, so an Enabled value of true is seen as a change by the first ApplySettings
    /// call and sets _wantView.
    /// </summary>
    private bool _lastAuto;
    /// <summary>
    /// Ensures the patch probe runs only once, even though OnGameReady publishes translations on
    /// every call.
    /// </summary>
    private bool _probed;
    /// <summary>
    /// Stores the camera state from the previous frame, which Announce uses to log only on
    /// transitions.
    /// </summary>
    private bool _wasActive;
    private float _lastDiagnostic;
    /// <summary>
    /// Caps the number of waiting-state log lines. At one line per 5 s, 12 lines cover about a
    /// minute, and Toggle raises the count back to at least 6.
    /// </summary>
    private int _diagnosticsLeft = 12;
    private MelonPreferences_Category _category;

    /// <summary>Se déplacer par rapport à la caméra plutôt qu'au monde.</summary>
    internal static bool CameraRelativeMovement { get; private set; } = true;

    protected override void OnModInitialize()
    {
        // The category identifier also forms the translation prefix Mods/SwarmKit_FirstPerson.
        var category = _category =
            MelonPreferences.CreateCategory("SwarmKit_FirstPerson",
                "Première personne");

        _enabled = category.CreateEntry("Enabled", false,
            description: "Passer automatiquement en vue subjective à chaque partie. "
                       + "La touche de bascule (ToggleKey) reste utilisable dans les deux "
                       + "cas : elle n'écrit jamais ce réglage.");
        _view = category.CreateEntry("View", CameraView.Temtem,
            description: "Temtem : caméra aux yeux de chaque Tem. "
                       + "Normalized : même écart au-dessus du centre de chaque Tem, "
                       + "l'ancienne position.");
        _eyeOffset = category.CreateEntry("EyeOffset", 0f,
            description: "Correction de la hauteur de la caméra, dans les deux vues.");
        _forwardOffset = category.CreateEntry("ForwardOffset", 0.35f,
            description: "Décalage de la caméra vers l'avant.");
        _fieldOfView = category.CreateEntry("FieldOfView", 80f,
            description: "Champ de vision en degrés. 60 = étroit, 100 = très large.");
        _sensitivity = category.CreateEntry("MouseSensitivity", 2.5f,
            description: "Sensibilité de la souris, en degrés par unité de déplacement.");
        _stickSpeed = category.CreateEntry("StickSpeed", 150f,
            description: "Vitesse du regard au stick droit poussé à fond, en degrés par "
                       + "seconde.");
        _invertY = category.CreateEntry("InvertY", false,
            description: "Inverser l'axe vertical de la souris et du stick droit.");

        // These calls must come before the LogRunEvents check below, because _logRunEvents is
        // created inside CreateHudEntries.
        CreateBehaviourEntries(category);
        CreateHudEntries(category);

        // This is checked only here, so changing LogRunEvents later does not create or remove the
        // diagnostics object.
        if (_logRunEvents?.Value == true)
            _diagnostics = new Services.RunDiagnostics(LoggerInstance);

        // ApplySettings runs before the log line so that _wantView already reflects Enabled when
        // it is reported.
        ApplySettings();
        LoggerInstance.Msg(
            $"Vue première personne chargée — passage automatique {(_wantView ? "activé" : "désactivé")}, "
            + $"{ToggleKey()} pour basculer.");
    }

    private void CreateBehaviourEntries(MelonPreferences_Category category)
    {
        // Debug entries always keep the value passed here, whatever the player's file contains.
        _lockCursor = category.CreateDevEntry("LockCursor", true,
            "Verrouiller le curseur au centre pendant la vue subjective.");
        _relativeMovement = category.CreateEntry("CameraRelativeMovement", true,
            description: "Se déplacer par rapport à la caméra. Désactivé, "
                       + "« avancer » pousse toujours vers le nord du monde, "
                       + "quelle que soit la direction du regard.");
        _hideModel = category.CreateDevEntry("HidePlayerModel", true,
            "Masquer son propre Temtem tant que la vue est active.");
        // Both delay defaults equal MinDelay. Lower values in the file are raised to MinDelay by
        // ClampDelay on every frame.
        _activationDelay = category.CreateEntry("ActivationDelay", MinDelay,
            description: "Secondes après le début de la partie avant de passer en vue "
                       + $"subjective. Minimum imposé : {MinDelay:0.#} s. En dessous, la "
                       + "caméra reprend avant que le run soit en place.");
        _reviveDelay = category.CreateEntry("ReviveDelay", MinDelay,
            description: "Secondes après une réanimation avant de revenir en vue "
                       + $"subjective. Minimum imposé : {MinDelay:0.#} s. En dessous, le "
                       + "personnage reste figé, la caméra reprenant pendant le relèvement.");
        _smoothTransition = category.CreateEntry("SmoothTransition", true,
            description: "Faire descendre la caméra progressivement au lieu de basculer "
                       + "instantanément.");
        _transitionDuration = category.CreateEntry("TransitionDuration", 0.5f,
            description: "Durée du mouvement de caméra, en secondes. Sans effet si "
                       + "SmoothTransition est désactivé.");
        // The key name is parsed on every frame by ToggleKey, and anything unparsable falls back
        // to F6.
        _toggleKey = category.CreateEntry("ToggleKey", "F6",
            description: "Touche qui bascule la vue pour la session en cours, sans "
                       + "modifier le réglage Enabled. Nom d'une valeur de UnityEngine.KeyCode.");
    }

    private void CreateHudEntries(MelonPreferences_Category category)
    {
        _relocateHud = category.CreateDevEntry("RelocateHud", true,
            "Remplacer la jauge de vie et les dashs du jeu par deux barres en haut à "
          + "gauche. Le jeu les place au-dessus du personnage, hors champ en vue subjective.");
        _hudScale = category.CreateDevEntry("HudScale", 1f,
            "Hauteur des barres. Leur largeur suit la barre d'expérience.");
        _logRunEvents = category.CreateDevEntry("LogRunEvents", false,
            "Journaliser mort, abandon, points de vie et fin de run. "
          + "Outil de diagnostic, à rallumer si un comportement de fin de partie surprend.");
    }

    /// <summary>
    /// Publie les traductions, puis vérifie une seule fois que les patchs
    /// sont en place.
    /// </summary>
    protected override void OnGameReady()
    {
        // _category is null only if OnModInitialize has not run. Translation publishing is
        // repeated on every call, unlike the probe below.
        if (_category != null)
            Services.FirstPersonTexts.Register(_category);

        if (_probed) return;
        _probed = true;

        // Each probe reports one of two failures: the game method could not be found, or it
        // carries no prefix or postfix.
        Probe(typeof(PlayerCameraBehaviour), "LateUpdate", "caméra");
        Probe(typeof(Il2CppContent.Scripts.Movement.PlayerMovementBehaviour),
            "SetAimDirection", "visée");
        Probe(typeof(Il2CppContent.Scripts.Movement.PlayerMovementBehaviour),
            "SetMovementDirection", "déplacement");
        Probe(typeof(Il2CppContent.Scripts.IngameCanvas.Players.PlayerCanvas),
            "LateUpdate", "affichage");
    }

    /// <summary>
    /// HarmonyX traduit un identifiant absent en No method to patch, sans
    /// nom ni détail. AccessTools.Method retourne null dans ce même cas.
    /// </summary>
    private void Probe(Type type, string method, string label)
    {
        var target = HarmonyLib.AccessTools.Method(type, method);
        if (target == null)
        {
            LoggerInstance.Error($"{type.Name}.{method} introuvable : le patch « {label} » "
                               + "ne fonctionnera pas. Le jeu a-t-il été mis à jour ?");
            return;
        }

        var info = HarmonyLib.Harmony.GetPatchInfo(target);
        // A null patch info means nothing is patched, which gives 0. Only prefixes and postfixes
        // are counted.
        var count = (info?.Prefixes.Count ?? 0) + (info?.Postfixes.Count ?? 0);
        if (count > 0)
            LoggerInstance.Msg($"Patch « {label} » actif ({count}).");
        else
            LoggerInstance.Error($"Patch « {label} » non appliqué.");
    }

    /// <summary>
    /// The order matters here. The toggle flips _wantView first. ApplySettings then overwrites it
    /// only when Enabled itself changed, so a toggle survives. Camera.Enabled is assigned only
    /// after both steps.
    /// </summary>
    protected override void OnModUpdate()
    {
        if (Input.GetKeyDown(ToggleKey()))
            Toggle();

        ApplySettings();
        Camera.Enabled = _wantView;
        Camera.Watchdog();

        Announce();
        Diagnose();
        _diagnostics?.Tick();

        // While the camera is active and the cursor is held free, as during a pause, nothing
        // happens here. The cursor is released only once the camera is inactive.
        if (Camera.IsActive && !Look.CursorHeldFree)
        {
            Look.Update();
        }
        else if (!Camera.IsActive)
        {
            Look.ReleaseCursor();
        }
    }
}
