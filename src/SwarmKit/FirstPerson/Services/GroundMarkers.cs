/*
 * Marks on screen where the player stands while first person hides its model. On each repaint the
 * ground point under the player is projected through the camera, and a small square is drawn there
 * when the point is in front of the camera. The player's transform is kept between frames and
 * dropped with the scene.
 */
using UnityEngine;

namespace SwarmKit.FirstPerson.Services
{
    /// <summary>
    /// Shows where the hidden player stands.
    /// </summary>
    public sealed class GroundMarkers
    {
        private static readonly Color Marker = new Color(1f, 1f, 1f, 0.8f);

        /// <summary>
        /// Transform of the marked player, kept while the camera has no player.
        /// </summary>
        private Transform _target;

        public void Draw(Camera camera)
        {
            if (camera == null || Event.current.type != EventType.Repaint)
            {
                return;
            }

            var player = FirstPersonMod.Camera.Player;
            if (player != null)
            {
                _target = player.transform;
            }
            if (_target == null)
            {
                return;
            }

            // A depth of 0 or less is behind the camera, where the projection is mirrored.
            Vector3 screen = camera.WorldToScreenPoint(_target.position);
            if (screen.z <= 0f)
            {
                return;
            }

            // The square is 1.5% of the screen height. Screen y runs up from the bottom, GUI y
            // down from the top.
            float size = Screen.height * 0.015f;
            GUI.color = Marker;
            GUI.DrawTexture(new Rect(screen.x - size * 0.5f, Screen.height - screen.y - size * 0.5f, size, size),
                Texture2D.whiteTexture);
            GUI.color = Color.white;
        }

        public void Forget()
        {
            _target = null;
        }
    }
}
