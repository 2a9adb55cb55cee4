/*
 * Debug log of a run, built only when LogRunEvents is on. It logs the framework's events as the mod
 * forwards them, and follows the local player from Subscribe on: each change of health, its death
 * and revive, and the end of the run, told apart as an abandon while alive or the end after death.
 * Each line carries Time.time.
 */
using System;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using MelonLoader;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.FirstPerson.Services
{
    internal sealed class RunDiagnostics : IDisposable
    {
        private readonly MelonLogger.Instance _log;
        /// <summary>
        /// Followed player, null when nothing is followed, with its health and dead state as last
        /// logged.
        /// </summary>
        private Player _player;
        private float _health;
        private bool _dead;

        public RunDiagnostics(MelonLogger.Instance log)
        {
            _log = log;
        }

        public void FrameworkEvent(string name)
        {
            Log($"événement : {name}");
        }

        public void Subscribe()
        {
            _player = Game.LocalPlayer;
            if (_player == null)
            {
                return;
            }

            _health = _player.CurrentHealth;
            _dead = _player.IsDead;
            Log($"suivi du joueur, vie {_health:0} / {_player.MaxHealth:0}");
        }

        public void Tick()
        {
            if (_player is null)
            {
                return;
            }

            if (!Game.IsRunning)
            {
                Log(_dead ? "fin du run" : "abandon de la partie");
                _player = null;
                return;
            }

            if (_player.CurrentHealth != _health)
            {
                _health = _player.CurrentHealth;
                Log($"vie {_health:0} / {_player.MaxHealth:0}");
            }

            if (_player.IsDead != _dead)
            {
                _dead = _player.IsDead;
                Log(_dead ? "mort du joueur" : "joueur réanimé");
            }
        }

        public void Dispose()
        {
            _player = null;
        }

        private void Log(string message)
        {
            _log.Msg($"[{Time.time:0.00}] {message}");
        }
    }
}
