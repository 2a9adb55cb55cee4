/*
 * Holds the labels and descriptions for the first-person settings and passes them to
 * PreferenceTexts.Register, together with the preference category and the section title "First
 * person". Each key is a preference entry name. It maps to a tuple of a French label, an English
 * label and an English description, and the table is built once as a static field.
 */
using System.Collections.Generic;
using MelonLoader;

// ReSharper disable StringLiteralTypo
namespace SwarmKit.FirstPerson.Services
{
    internal static class FirstPersonTexts
    {
        /// <summary>
        /// The category passed in is handed on unchanged, with the shared table and null as the
        /// last argument.
        /// </summary>
        public static void Register(MelonPreferences_Category category)
        {
            // The global:: prefix reaches the top-level PreferenceTexts type, so no name in this
            // namespace can be taken for it.
            global::PreferenceTexts.Register(category, "First person", Entries, null);
        }

        /// <summary>
        /// Keyed by preference entry name, in the order French label, English label, English
        /// description. Only the first two elements are labels; the third is longer help text.
        /// </summary>
        private static readonly Dictionary<string, (string French, string English, string Description)> Entries
            = new Dictionary<string, (string French, string English, string Description)>
            {
                // The 3 s minimum these descriptions state for ActivationDelay and ReviveDelay
                // matches the 3 s defaults of those properties in FirstPersonCamera. Each
                // description also spells out how a setting interacts with others, such as
                // ToggleKey never writing Enabled.
                ["Enabled"] = ("Activée", "Enabled",
                    "Switch to first-person view automatically each run. The toggle key (ToggleKey) works either way: it never writes this setting."),
                ["View"] = ("Vue", "View",
                    "Temtem: camera at each Tem's eyes. Normalized: same distance above each Tem's center, the former position."),
                ["EyeOffset"] = ("Correction de la hauteur", "Height correction",
                    "Correction of the camera height, in both views."),
                ["ForwardOffset"] = ("Décalage avant", "Forward offset",
                    "Forward offset of the camera."),
                ["FieldOfView"] = ("Champ de vision", "Field of view",
                    "Field of view in degrees. 60 = narrow, 100 = very wide."),
                ["MouseSensitivity"] = ("Sensibilité de la souris", "Mouse sensitivity",
                    "Mouse sensitivity, in degrees per unit of movement."),
                ["StickSpeed"] = ("Vitesse du stick droit", "Right stick speed",
                    "Look speed with the right stick pushed all the way, in degrees per second."),
                ["InvertY"] = ("Inverser l'axe vertical", "Invert Y",
                    "Invert the vertical axis of the mouse and the right stick."),
                ["LockCursor"] = ("Verrouiller le curseur", "Lock cursor",
                    "Lock the cursor at the center during first-person view."),
                ["CameraRelativeMovement"] = ("Déplacement relatif à la caméra", "Camera-relative movement",
                    "Move relative to the camera. When disabled, « forward » always pushes toward world north, whatever the look direction."),
                ["HidePlayerModel"] = ("Masquer son Temtem", "Hide player model",
                    "Hide your own Temtem while the view is active."),
                ["ActivationDelay"] = ("Délai d'activation", "Activation delay",
                    "Seconds after the run starts before switching to first-person view. Enforced minimum: 3 s. Below that, the camera takes over again before the run is set up."),
                ["ReviveDelay"] = ("Délai après réanimation", "Revive delay",
                    "Seconds after a revive before returning to first-person view. Enforced minimum: 3 s. Below that, the character stays frozen, the camera taking over during the revive."),
                ["SmoothTransition"] = ("Transition douce", "Smooth transition",
                    "Lower the camera gradually instead of switching instantly."),
                ["TransitionDuration"] = ("Durée de transition", "Transition duration",
                    "Duration of the camera movement, in seconds. No effect if SmoothTransition is disabled."),
                ["ToggleKey"] = ("Touche de bascule", "Toggle key",
                    "Key toggling the view for the current session, without changing the Enabled setting. Name of a UnityEngine.KeyCode value."),
                ["RelocateHud"] = ("Barres de vie et de dash", "Health and dash bars",
                    "Replace the game's health bar and dashes with two bars at the top left. The game places them above the character, out of view in first-person view."),
                ["HudScale"] = ("Hauteur des barres", "Bar height",
                    "Height of the health and dash bars. Their width follows the experience bar."),
                ["LogRunEvents"] = ("Journaliser la partie", "Log run events",
                    "Log death, abandon, health and run end. Diagnostic tool, turn it back on if an end-of-run behavior is surprising."),
            };
    }
}
