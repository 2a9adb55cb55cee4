/*
 * The other part of FirstPersonCamera: the camera's height at the eye and the hiding of the
 * player's own model. The Temtem view measures the eye on the head bone once for each player, and
 * estimates it from the mesh while no head bone is found. The model is hidden once for each player.
 * The end of an evolution changes the model, so the eye is measured and the model hidden again.
 */
using System;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using SwarmKit.FirstPerson.Models;
using UnityEngine;

namespace SwarmKit.FirstPerson.Services
{
    public sealed partial class FirstPersonCamera
    {
        /// <summary>
        /// World height of the camera for the current view, EyeOffset included.
        /// </summary>
        private float EyeY(Player player)
        {
            NoteEvolution(player);
            if (View == CameraView.Normalized)
            {
                return player.ScaledMidPosition.y + NormalizedEyeHeight + EyeOffset;
            }

            // A new player is measured again.
            float feet = player.transform.position.y;
            if (_eyeInstance != player.Pointer)
            {
                _eyeInstance = player.Pointer;
                _eyeAboveFeet = float.NaN;
            }
            if (float.IsNaN(_eyeAboveFeet))
            {
                SkinnedMeshRenderer mesh = player.GetComponentInChildren<SkinnedMeshRenderer>();
                _eyeAboveFeet = HeadAboveFeet(mesh, feet);
                if (float.IsNaN(_eyeAboveFeet))
                {
                    return feet + EstimatedEyeAboveFeet(mesh, player, feet) + EyeOffset;
                }
            }
            return feet + _eyeAboveFeet + EyeOffset;
        }

        /// <summary>
        /// Height of the head bone above the feet, or NaN when the mesh has no bone named head.
        /// </summary>
        private static float HeadAboveFeet(SkinnedMeshRenderer mesh, float feet)
        {
            if (mesh == null)
            {
                return float.NaN;
            }

            foreach (Transform bone in mesh.bones)
            {
                if (bone != null && bone.name.IndexOf("head", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return bone.position.y - feet;
                }
            }
            return float.NaN;
        }

        /// <summary>
        /// A little below the top of the mesh, or the Normalized height without a mesh.
        /// </summary>
        private static float EstimatedEyeAboveFeet(SkinnedMeshRenderer mesh, Player player, float feet)
        {
            if (mesh == null)
            {
                return player.ScaledMidPosition.y + NormalizedEyeHeight - feet;
            }

            Bounds bounds = mesh.bounds;
            return bounds.max.y - bounds.size.y * 0.1f - feet;
        }

        /// <summary>
        /// At the end of an evolution the model is new: its eye and renderers are taken again.
        /// </summary>
        private void NoteEvolution(Player player)
        {
            bool evolving = player.IsEvolving;
            if (_wasEvolving && !evolving)
            {
                _eyeAboveFeet = float.NaN;
                _hiddenInstance = IntPtr.Zero;
            }
            _wasEvolving = evolving;
        }

        /// <summary>
        /// Hides the player's renderers that are still drawn, once for each player, and again once
        /// ShowModel has emptied the list.
        /// </summary>
        private void HideModel(Player player)
        {
            if (_hiddenInstance == player.Pointer && _hidden.Count > 0)
            {
                return;
            }

            ShowModel();
            _hiddenInstance = player.Pointer;
            foreach (Renderer r in player.GetComponentsInChildren<Renderer>())
            {
                if (!r.forceRenderingOff)
                {
                    r.forceRenderingOff = true;
                    _hidden.Add(r);
                }
            }
        }
    }
}
