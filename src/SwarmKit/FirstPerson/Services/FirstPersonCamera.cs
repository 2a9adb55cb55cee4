/*
 * Moves the world camera to the local player's eye from a Harmony postfix, and gives the
 * third-person view back when that is needed. Each Apply call resolves the player and tracks it by
 * native pointer. It notes deaths and revives, and waits out the activation or revive delay
 * counted from _playerSeenAt. The first frame after the delay saves the third-person state, and
 * later frames pose the camera from the MouseLook rotation. Death, a disabled view, a missing
 * player or a running delay all lead to Restore. Restore replays the saved lens settings and
 * rotation, and rebuilds the position from the saved offset to the player. Watchdog, Deactivate
 * and Invalidate reset this shared state when the postfix stops, when the view is turned off, or
 * when the scene changes.
 */
using System;
using System.Collections.Generic;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppMultiplayer.Scripts.Instances;
using SwarmKit.FirstPerson.Models;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.FirstPerson.Services
{
    /// <summary>
    /// Takes over the world camera once a delay has passed since the player
    /// appeared, and puts it at the eye of the player's Temtem. The
    /// third-person view is given back on death, during the wait after a
    /// revive, and when the view is turned off.
    /// </summary>
    public sealed partial class FirstPersonCamera
    {
        private const float NormalizedEyeHeight = 1.5f;

        /// <summary>
        /// Renderers that ShowModel turns back on one by one and then clears. Invalidate drops them
        /// without touching them.
        /// </summary>
        private readonly List<Renderer> _hidden = new List<Renderer>();

        private IntPtr _eyeInstance = IntPtr.Zero;
        private Camera _camera;
        /// <summary>
        /// Set by Save and cleared by Restore and Invalidate. While true, the saved fields below
        /// hold the view to put back, and Apply doesn't call Engage again.
        /// </summary>
        private bool _saved;
        private bool _savedOrthographic;
        private float _savedFov;
        private float _savedNearClip;
        private Vector3 _savedPosition;
        private Vector3 _savedOffset;
        private Quaternion _savedRotation;
        /// <summary>
        /// Last player Apply resolved, possibly null. RestoredPosition reads it, and other code
        /// reads it through Player.
        /// </summary>
        private Player _player;
        /// <summary>
        /// Dead state read on the previous Apply. NoteRevival sees a change from true to false on
        /// the same pointer as a revive.
        /// </summary>
        private bool _deadLastFrame;
        /// <summary>
        /// The current wait comes after a revive; cleared when restarting.
        /// </summary>
        private bool _afterRevive;
        private IntPtr _hiddenInstance;
        private bool _wasEvolving;
        /// <summary>
        /// Smoothed look rotation that Pose slerps toward Look.Rotation. Engage sets it to the
        /// aligned look; Restore and Invalidate reset it to identity.
        /// </summary>
        private Quaternion _currentRotation = Quaternion.identity;
        /// <summary>
        /// Unscaled time at which Engage started the move toward the eye. A negative value means no
        /// move, and Progress then returns 1.
        /// </summary>
        private float _transitionStartedAt = -1f;
        /// <summary>
        /// Frame of the last Apply that found a camera, or -1 before that. Describe and Watchdog
        /// both treat a gap of more than 5 frames as the postfix having stopped.
        /// </summary>
        private int _lastApplyFrame = -1;

        /// <summary>
        /// Tracked player through the run, to force the wait again after a
        /// revive (the same C# object and nothing else changes, which is how
        /// the game expresses it).
        /// </summary>
        private IntPtr _trackedPlayer = IntPtr.Zero;
        /// <summary>
        /// Time.time at which the tracked player was first seen or last revived. The delay runs on
        /// this scaled clock, while the transition runs on unscaled time.
        /// </summary>
        private float _playerSeenAt = -1f;
        #region Settings

        /// <summary>
        /// While false, Apply restores any taken view and returns. Deactivate sets it false.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Seconds to wait after a revive before restarting the view. Same
        /// lower limit as the initial delay: below that, the view restarts
        /// before the character gets up and the run's starting shot is shown
        /// again.
        /// </summary>
        public float ReviveDelay { get; set; } = 3f;

        /// <summary>
        /// Seconds to wait before switching to first person, counted from the
        /// player's first appearance, so that the run setup started by the
        /// game doesn't have to juggle with two cameras.
        /// </summary>
        public float ActivationDelay { get; set; } = 3f;

        /// <summary>
        /// Delay actually used, after a revive or at the start.
        /// </summary>
        private float CurrentDelay => _afterRevive ? ReviveDelay : ActivationDelay;

        public CameraView View { get; set; }

        /// <summary>
        /// Height above the eye (Temtem) or above the feet (Normalized).
        /// </summary>
        public float EyeOffset { get; set; }

        /// <summary>
        /// Eye height above the feet, read from the Temtem's head bone. NaN as
        /// long as no head bone was found; falls back to an estimate from the
        /// SkinnedMeshRenderer.
        /// </summary>
        private float _eyeAboveFeet = float.NaN;

        /// <summary>
        /// Forward offset of the camera, in world units. The eye sits exactly
        /// on the head bone, and the first person view reads from the front:
        /// without this offset the camera would be looking at the back of the
        /// Temtem’s head, the face hidden by the skull.
        /// </summary>
        public float ForwardOffset { get; set; } = 0.35f;
        /// <summary>
        /// Target field of view in degrees. Pose lerps from the saved field of view to this value
        /// as the transition progresses.
        /// </summary>
        public float FieldOfView { get; set; } = 80f;
        /// <summary>
        /// Rate of the exponential slerp in Pose, where 0 or less follows the look exactly.
        /// Example: at 10 with a 1/60 s frame, each step covers 1 - e^(-1/6), about 0.15 of the
        /// remaining angle.
        /// </summary>
        public float Smoothing { get; set; }
        /// <summary>
        /// Checked on every Pose. True hides the model only once the transition is complete; false
        /// shows any renderers that were hidden.
        /// </summary>
        public bool HidePlayerModel { get; set; } = true;

        /// <summary>
        /// 0 while the camera is still in the third-person view, 1 once it has
        /// reached the eye position, going up <see cref="TransitionDuration"/>.
        /// </summary>
        public float TransitionProgress { get; private set; } = 1f;

        /// <summary>
        /// Duration of that climb, in seconds; 0 or less switches instantly.
        /// </summary>
        public float TransitionDuration { get; set; }

        /// <summary>
        /// True once the camera has been stolen from its third-person view;
        /// used by other systems to know whether the view is the world’s or
        /// first person.
        /// </summary>
        public bool IsActive { get; private set; }
        /// <summary>
        /// Gives the look rotation and flat forward direction. This class aligns it, levels its
        /// pitch and has it capture the cursor.
        /// </summary>
        public MouseLook Look { get; }
        #endregion

        public FirstPersonCamera(MouseLook look) { Look = look; }

        /// <summary>
        /// Camera from the last Apply that found one, or null after Invalidate.
        /// </summary>
        public Camera LastCamera => _camera;
        public Player Player => _player;

        /// <summary>
        /// True for a player handled by another client: the first person view
        /// is a local view and must wait until that client takes over.
        /// </summary>
        internal static bool IsRemote(Player player)
        {
            // TryCast gives null for a player that is not a CoopPlayer. So only a coop player that
            // isn't local counts as remote, and a null player never does.
            return player?.TryCast<CoopPlayer>() is CoopPlayer coop && !coop.IsLocalPlayer;
        }

        /// <summary>
        /// Reason shown on the configuration page when the view isn't steered.
        /// </summary>
        public string Describe()
        {
            // The checks run from the broadest cause to the narrowest, so the first one that holds
            // is the reason shown.
            if (!Enabled)
            {
                return "vue non demandée, ou partie terminée";
            }

            if (_lastApplyFrame < 0)
            {
                return "le postfixe caméra n'a jamais été appelé";
            }

            // Same 5-frame threshold that Watchdog uses.
            if (Time.frameCount - _lastApplyFrame > 5)
            {
                return "postfixe caméra à l'arrêt (hors partie)";
            }

            if (_trackedPlayer == IntPtr.Zero)
            {
                return "aucun joueur cible";
            }

            if (_deadLastFrame)
            {
                return "joueur mort (ou partie abandonnée)";
            }

            if (IsActive)
            {
                return "active";
            }

            // Example: a 3 s delay with the player seen 1.2 s ago leaves 1.8 s. The Max below
            // keeps an elapsed delay from showing a negative count.
            float remaining = CurrentDelay - (Time.time - _playerSeenAt);
            return $"attente du délai {(_afterRevive ? "de réanimation" : "d'activation")}, " +
                $"encore {Mathf.Max(0f, remaining):0.#} s";
        }

        public string LastProblem { get; private set; }

        /// <summary>
        /// Called from the Harmony postfix of
        /// PlayerCameraBehaviour.LateUpdate.
        /// </summary>
        public void Apply(PlayerCameraBehaviour behaviour)
        {
            Player target = behaviour.Target;

            // Another client's player also gets a camera behaviour: that one
            // is left alone.
            if (IsRemote(target))
            {
                return;
            }

            // On the lobby and results scenes there's no local player and the
            // camera is the title's one: nothing to do, and above all not a
            // Problem that would stick around for the rest of the session.
            if (target == null && Game.IsCoop)
            {
                return;
            }

            Camera camera = behaviour.MainCamera;
            if (camera == null)
            {
                Problem("MainCamera absente");
                return;
            }

            // Stored before the checks below, so Watchdog, Describe and Deactivate act on this
            // camera and frame even when the view then stays off.
            _camera = camera;
            _lastApplyFrame = Time.frameCount;
            // The local player when the behaviour has no target; else there's
            // nothing to follow: back to normal, to release the renderers if
            // any and to forget the player.
            Player player = target ?? Game.LocalPlayer;
            _player = player;

            // IsDead counts a failed read as dead, so a player that can't be read also sends the
            // view back.
            bool deadNow = player != null && IsDead(player);
            // Identity is the native pointer: a revived player keeps its tracking, and a different
            // character starts its own.
            bool samePlayer = player != null
                && player.Pointer == _trackedPlayer;
            // Runs before the early return below, so a dead frame is recorded and the next live
            // frame on the same pointer is seen as a revive.
            NoteRevival(samePlayer, deadNow);

            if (!Enabled || player == null || deadNow)
            {
                if (IsActive || _saved)
                {
                    Restore(camera);
                }

                // Player gone: the next one has to wait its own delay.
                if (player == null)
                {
                    _trackedPlayer = IntPtr.Zero;
                }
                return;
            }

            // A new pointer restarts the activation delay from the current time.
            if (!samePlayer)
            {
                StartTracking(player);
            }

            // Still within the delay: a view taken earlier is put back. For example, after a
            // revive the third-person view returns for ReviveDelay seconds.
            if (Time.time - _playerSeenAt < CurrentDelay)
            {
                if (IsActive || _saved)
                {
                    Restore(camera);
                }
                return;
            }

            // Only the first frame past the delay saves. Later frames keep that state, so Restore
            // goes back to the view from before first person, not to the eye.
            if (!_saved)
            {
                Engage(camera, player);
            }

            IsActive = true;
            Look.CaptureCursor();

            Pose(camera, player);
        }

        /// <summary>
        /// Tracks changes of life of a same player object. A revival is the
        /// first frame where that player is no longer read dead.
        /// </summary>
        private void NoteRevival(bool samePlayer, bool deadNow)
        {
            // Example: dead on one frame and alive on the next with the same pointer counts as
            // revived. A change of player never counts, because samePlayer is then false.
            bool revived = samePlayer && _deadLastFrame && !deadNow;
            _deadLastFrame = deadNow;

            if (revived)
            {
                // Restarting the clock and flagging the revive makes Apply wait ReviveDelay before
                // taking the camera again.
                _playerSeenAt = Time.time;
                _afterRevive = true;
                SwarmKitLog.Debug($"première personne : réanimation, reprise dans {ReviveDelay:0.##} s");
            }
        }

        private void StartTracking(Player player)
        {
            _trackedPlayer = player.Pointer;
            _playerSeenAt = Time.time;
            _afterRevive = false;
            // The pitch of the new look restarts from horizontal.
            Look.LevelPitch();
            // The eye height is measured again on the new character.
            _eyeAboveFeet = float.NaN;
        }

        private void Engage(Camera camera, Player player)
        {
            // Save runs first, so the third-person field of view, position and offset are captured
            // before Pose changes them.
            Save(camera, player);
            // The look starts on the direction the third-person view pointed
            // at, projected horizontally: no jolt.
            Vector3 look = camera.transform.forward;
            look.y = 0f;
            // A camera looking almost straight down has nearly no horizontal forward, so its up
            // vector gives the facing instead. Example: forward (0.05, -0.99, 0.05) projects to a
            // squared length of 0.005, which is under 0.01.
            if (look.sqrMagnitude < 0.01f)
            {
                look = camera.transform.up;
            }
            Look.AlignTo(look);
            // Smoothing starts from the aligned look, not from a fixed world direction.
            _currentRotation = Look.Rotation;
            // Unscaled time keeps the transition running whatever the game's time scale is.
            _transitionStartedAt = Time.unscaledTime;
        }

        private void Pose(Camera camera, Player player)
        {
            Transform t = camera.transform;
            // The pose the game set this frame is the start of the blend, so during the transition
            // the camera slides from the game's view toward the eye.
            Vector3 from = t.position;
            Quaternion fromRotation = t.rotation;

            TransitionProgress = Progress();

            if (camera.orthographic)
            {
                camera.orthographic = false;
            }

            // Example: a saved 40°, a target of 80° and a progress of 0.5 give 60°.
            camera.fieldOfView = Mathf.Lerp(_savedFov, FieldOfView, TransitionProgress);
            // A near clip plane pushed far back would strip large triangles
            // from the world in first person.
            if (camera.nearClipPlane > 0.06f)
            {
                camera.nearClipPlane = 0.05f;
            }

            Quaternion target = Look.Rotation;
            _currentRotation = Smoothing <= 0f
                ? target
                : Quaternion.Slerp(_currentRotation, target,
                    1f - Mathf.Exp(-Smoothing * Time.deltaTime));

            // The mid point gives the horizontal position and EyeY gives the height. The result is
            // then pushed along the flat look direction by ForwardOffset.
            Vector3 position = player.ScaledMidPosition;
            position.y = EyeY(player);
            position += Look.FlatForward * ForwardOffset;
            t.SetPositionAndRotation(
                Vector3.Lerp(from, position, TransitionProgress),
                Quaternion.Slerp(fromRotation, _currentRotation, TransitionProgress));

            if (HidePlayerModel && TransitionProgress >= 1f)
            {
                HideModel(player);
            }
            else if (!HidePlayerModel && _hidden.Count > 0)
            {
                ShowModel();
            }
        }

        /// <summary>
        /// True while the player is dead, except for a coop player in ghost
        /// mode. A read that fails counts as dead.
        /// </summary>
        private static bool IsDead(Player player)
        {
            try
            {
                if (!player.IsDead)
                {
                    return false;
                }

                // A dead coop player in ghost mode counts as alive. A non-coop player that reads
                // dead stays dead.
                var coop = player.TryCast<CoopPlayer>();
                return coop == null || !coop.IsGhostMode;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Turns the hidden renderers back on and forgets them.
        /// </summary>
        private void ShowModel()
        {
            foreach (Renderer r in _hidden)
            {
                // Each renderer is guarded on its own, so one destroyed renderer doesn't stop the
                // others from showing.
                try { if (r != null) { r.forceRenderingOff = false; } }
                catch { }
            }
            _hidden.Clear();
        }

        private float Progress()
        {
            if (TransitionDuration <= 0f || _transitionStartedAt < 0f)
            {
                return 1f;
            }

            float t = Mathf.Clamp01((Time.unscaledTime - _transitionStartedAt) / TransitionDuration);
            // Smoothstep easing, 3t² - 2t³, which starts and ends at zero speed. Example: t = 0.25
            // gives 0.15625, and t = 0.5 gives 0.5.
            return t * t * (3f - 2f * t);
        }

        private void Save(Camera camera, Player player)
        {
            _savedOrthographic = camera.orthographic;
            _savedFov = camera.fieldOfView;
            _savedNearClip = camera.nearClipPlane;
            _savedPosition = camera.transform.position;
            // The offset to the player lets Restore put the camera back relative to where the
            // player is now, not where it stood when first person began.
            _savedOffset = camera.transform.position - player.ScaledMidPosition;
            _savedRotation = camera.transform.rotation;
            _saved = true;
        }

        private Vector3 RestoredPosition()
        {
            // Falls back to the absolute saved position when there is no player or reading its
            // position throws.
            try
            {
                if (_player != null)
                {
                    return _player.ScaledMidPosition + _savedOffset;
                }
            }
            catch { }

            return _savedPosition;
        }

        /// <summary>
        /// Puts the saved third-person view back.
        /// </summary>
        public void Restore(Camera camera)
        {
            // Renderers are shown again even when no view was saved.
            ShowModel();
            if (camera != null && _saved)
            {
                try
                {
                    camera.orthographic = _savedOrthographic;
                    camera.fieldOfView = _savedFov;
                    camera.nearClipPlane = _savedNearClip;
                    camera.transform.SetPositionAndRotation(RestoredPosition(), _savedRotation);
                }
                catch (Exception e)
                {
                    Problem("restauration de la caméra : " + e.Message);
                }
            }

            // The state is reset even when the camera is null or the restore throws, so the next
            // taken view goes through Engage again.
            _saved = false;
            IsActive = false;
            _currentRotation = Quaternion.identity;
            _transitionStartedAt = -1f;
            TransitionProgress = 1f;
        }

        /// <summary>
        /// Turns the view off when the camera postfix hasn't been called for
        /// a few frames while the view is active.
        /// </summary>
        public void Watchdog()
        {
            if (IsActive && Time.frameCount - _lastApplyFrame > 5)
            {
                Deactivate();
            }
        }

        /// <summary>
        /// Turns the view off, whether it was active or in its wait window:
        /// the hidden renderers don't stay off until the camera is taken over
        /// again.
        /// </summary>
        public void Deactivate()
        {
            // Clearing Enabled keeps Apply from taking the camera again until the setting is
            // turned back on.
            Enabled = false;
            if (IsActive || _saved)
            {
                Restore(_camera);
            }
            else
            {
                ShowModel();
            }
        }

        /// <summary>
        /// Called on a scene change (lobby to adventure map): the character
        /// renderers don't exist any more and the saved transform belongs to
        /// the previous scene.
        /// </summary>
        public void Invalidate()
        {
            // Renderers are dropped without touching them. Clearing _trackedPlayer makes the next
            // player wait its own activation delay.
            _hidden.Clear();
            _camera = null;
            _trackedPlayer = IntPtr.Zero;
            _deadLastFrame = false;
            _afterRevive = false;
            _saved = false;
            IsActive = false;
            _currentRotation = Quaternion.identity;
            _transitionStartedAt = -1f;
            TransitionProgress = 1f;
        }

        private void Problem(string message)
        {
            // A message is logged only when it differs from the previous one, so a problem
            // repeated every frame is logged once.
            if (LastProblem == message)
            {
                return;
            }

            LastProblem = message;
            SwarmKitLog.Warn("Première personne : " + message);
        }
    }
}
