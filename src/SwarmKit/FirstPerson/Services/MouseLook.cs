/*
 * Holds the first-person look as a yaw and a pitch, turned by the mouse in Update and by the right
 * stick in TurnWithStick. The mouse source is chosen once: the legacy input axes, or none where the
 * game reads input another way. The class also owns the cursor while the view is active: it locks it
 * when asked, gives back only a cursor it took, and can hold it free during a pause.
 */
using System;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.FirstPerson.Services
{
    /// <summary>
    /// Turns the first-person view with the mouse or the right stick.
    /// </summary>
    public sealed class MouseLook
    {
        /// <summary>
        /// The pitch stays this many degrees short of straight up and straight down.
        /// </summary>
        private const float MaxPitch = 85f;

        private float _yaw;
        /// <summary>
        /// Unity's sign: a positive pitch looks down.
        /// </summary>
        private float _pitch;
        private bool _sourceChosen;
        private bool _hasSource;
        /// <summary>
        /// True while the cursor is locked by this class, so ReleaseCursor leaves alone a cursor
        /// that the game set.
        /// </summary>
        private bool _capturedCursor;

        /// <summary>Degrees per unit of mouse movement.</summary>
        public float Sensitivity { get; set; } = 2.5f;
        /// <summary>Degrees per second with the stick pushed all the way.</summary>
        public float StickSpeed { get; set; } = 150f;
        public bool InvertY { get; set; }
        public bool LockCursor { get; set; } = true;
        /// <summary>
        /// Set during a pause: the cursor stays free and the look doesn't turn.
        /// </summary>
        public bool CursorHeldFree { get; private set; }
        /// <summary>
        /// The mouse source, as shown in the activation log line.
        /// </summary>
        public string SourceName { get; private set; } = "non choisie";

        /// <summary>Pitch, then yaw, no roll.</summary>
        public Quaternion Rotation => Quaternion.Euler(_pitch, _yaw, 0f);

        /// <summary>Horizontal forward of the yaw, of unit length.</summary>
        public Vector3 FlatForward => Quaternion.Euler(0f, _yaw, 0f) * Vector3.forward;

        /// <summary>Sets the yaw to the direction's horizontal heading.</summary>
        public void AlignTo(Vector3 direction)
        {
            _yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        public void LevelPitch()
        {
            _pitch = 0f;
        }

        /// <summary>
        /// Chooses the mouse source once. Reading the legacy axes throws where the game has no
        /// legacy input; the look then has no mouse source.
        /// </summary>
        public void EnsureSource()
        {
            if (_sourceChosen)
            {
                return;
            }

            _sourceChosen = true;
            try
            {
                Input.GetAxisRaw("Mouse X");
                _hasSource = true;
                SourceName = "Input Manager";
            }
            catch (Exception e)
            {
                SourceName = "aucune";
                SwarmKitLog.Warn($"Souris illisible, regard à la souris désactivé : {e.Message}");
            }
        }

        public void Update()
        {
            EnsureSource();
            if (!_hasSource)
            {
                return;
            }

            Turn(Input.GetAxisRaw("Mouse X") * Sensitivity, Input.GetAxisRaw("Mouse Y") * Sensitivity);
        }

        public void TurnWithStick(Vector2 stick, float deltaTime)
        {
            float degrees = StickSpeed * deltaTime;
            Turn(stick.x * degrees, stick.y * degrees);
        }

        /// <summary>
        /// A positive vertical turn looks up, or down with InvertY.
        /// </summary>
        private void Turn(float horizontal, float vertical)
        {
            _yaw = (_yaw + horizontal) % 360f;
            _pitch = Mathf.Clamp(_pitch + (InvertY ? vertical : -vertical), -MaxPitch, MaxPitch);
        }

        public void CaptureCursor()
        {
            if (!LockCursor || CursorHeldFree)
            {
                return;
            }

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            _capturedCursor = true;
        }

        public void ReleaseCursor()
        {
            if (!_capturedCursor)
            {
                return;
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            _capturedCursor = false;
        }

        public void HoldCursorFree()
        {
            CursorHeldFree = true;
            ReleaseCursor();
        }

        /// <summary>
        /// The camera's next Apply captures the cursor again.
        /// </summary>
        public void ResumeCursorCapture()
        {
            CursorHeldFree = false;
        }
    }
}
