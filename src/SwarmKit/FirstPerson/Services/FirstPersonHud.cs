/*
 * Hides the game's per-player bar group by scaling it to zero, and draws replacement health and
 * dash bars at the top of the screen with immediate-mode GUI. Hide finds the group as the canvas
 * child that holds the health fill, keeps its first scale, and stores the canvas. Draw runs only
 * on repaint while a canvas is stored, and reads the player from FirstPersonMod.Camera. The dash
 * bar keeps its own recharge timer across frames, and the dash icons are cut from the canvas's
 * dash sprite texture. Restore puts the saved scale back and Forget drops the canvas, which stops
 * Draw.
 */
using System;
using System.Reflection;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppContent.Scripts.IngameCanvas.Players;
using Il2CppContent.Scripts.Movement;
using SwarmKit.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SwarmKit.FirstPerson.Services
{
    /// <summary>
    /// Replaces the bars the stock canvas draws above the Temtem, invisible
    /// from the first person view, with two bars at the top of the screen.
    /// The stock group is scaled down to zero and its size restored later.
    /// </summary>
    public sealed class FirstPersonHud
    {
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Multiplies the bar height only; the bar width depends on the screen width alone.
        /// </summary>
        public float Scale { get; set; } = 1f;

        private static readonly Color Health = new Color(185 / 255f, 232 / 255f, 70 / 255f);
        private static readonly Color Dash = new Color(214 / 255f, 167 / 255f, 90 / 255f);
        // Same color, more transparent, while recharging.
        private static readonly Color Recharge = new Color(214 / 255f, 167 / 255f, 90 / 255f, 0.55f);

        /// <summary>
        /// Loaded once, on the first drawing pass.
        /// </summary>
        private static Texture2D _back;
        private static Texture2D _fill;

        /// <summary>
        /// Set by Hide. Draw does nothing while it is null, and DrawDashes reads the dash image
        /// from it.
        /// </summary>
        private PlayerCanvas _canvas;
        private Transform _group;
        /// <summary>
        /// Scale of _group before it was zeroed, taken only when the group changes.
        /// </summary>
        private Vector3 _savedScale = Vector3.one;
        /// <summary>
        /// Recharge state kept across frames, with its start time in _rechargeStart.
        /// </summary>
        private bool _recharging;
        private float _rechargeStart;
        private GUIStyle _label;
        private string _lastProblem;

        public void Hide(PlayerCanvas canvas)
        {
            // The group is the canvas's direct child that contains the health fill, so the whole
            // block goes away at once.
            Transform group = canvas.healthFill == null
                ? null
                : GroupOf(canvas.healthFill.transform, canvas.transform);

            if (group == null)
            {
                Problem("groupe de la jauge introuvable");
                return;
            }

            // A new group at each switch of scene: remembered only once, the
            // original size is otherwise lost.
            if (_group != group)
            {
                _group = group;
                _savedScale = group.localScale;
            }

            _canvas = canvas;
            // Set on every call, so zero scale hides the group without disabling it.
            group.localScale = Vector3.zero;
        }

        /// <summary>
        /// Called from the OnGUI of the mod, as a last step: the bare Unity
        /// GUI always sits in front of the UGUI.
        /// </summary>
        public void Draw()
        {
            // OnGUI runs for several event types each frame; drawing only on Repaint paints the
            // bars once.
            if (!Enabled || _canvas == null || !Game.IsRunning || Event.current.type != EventType.Repaint)
            {
                return;
            }

            Player player = FirstPersonMod.Camera.Player;
            if (player == null)
            {
                return;
            }

            try
            {
                // Sizes follow the screen. Example at 1920×1080 with Scale 1: the bars are 25.92
                // high with a 10.37 gap, and each is 367.3 wide, starting at (109.44, 7.56).
                int height = Screen.height;
                float left = Screen.width * 0.057f;
                float totalHeight = height * 0.024f * Scale;
                float gap = totalHeight * 0.4f;
                // Both bars together, with their gap, take 38.8% of the
                // screen width.
                float span = Screen.width * 0.388f - gap;
                float width = span * 0.5f;
                var health = new Rect(left, height * 0.007f, width, totalHeight);
                var energy = new Rect(health.xMax + gap, health.y, width, totalHeight);

                Load();
                // A maximum below 1 is raised to 1, so the ratio never divides by zero. Clamping
                // the current value keeps the fill within 0..1.
                float maxHealth = Mathf.Max(player.MaxHealth, 1f);
                float curHealth = Mathf.Clamp(player.CurrentHealth, 0f, maxHealth);
                DrawBar(health, curHealth / maxHealth, Health);

                if (_label == null)
                {
                    _label = new GUIStyle(GUI.skin.label)
                    {
                        alignment = TextAnchor.MiddleCenter,
                        fontStyle = FontStyle.Bold,
                        padding = new RectOffset(),
                    };
                }
                // The font is 60% of the bar height and never under 8. Example: a height of 25.92
                // gives 16.
                _label.fontSize = Mathf.Max(8, Mathf.RoundToInt(health.height * 0.6f));
                GUI.color = Color.white;
                GUI.contentColor = Color.black;
                GUI.Label(health, $"{curHealth:0} / {maxHealth:0}", _label);
                GUI.contentColor = Color.white;

                DrawDashes(energy, player);
            }
            catch (Exception e)
            {
                // The full exception text is logged, once for each distinct message.
                Problem("dessin impossible : " + e);
            }
            finally
            {
                // Always resets the tint, so GUI drawn later isn't coloured.
                GUI.color = Color.white;
            }
        }

        private static void Load()
        {
            // Both textures load on the first call. A null _back makes the next call try again,
            // and DrawBar skips any layer that is null.
            if (_back != null)
            {
                return;
            }

            Assembly assembly = typeof(FirstPersonHud).Assembly;
            _back = TextureHelper.LoadPng(assembly, "SwarmKit.FirstPerson", "Assets", "bar_back.png");
            _fill = TextureHelper.LoadPng(assembly, "SwarmKit.FirstPerson", "Assets", "bar_fill.png");
        }

        private static Rect Inner(Rect rect)
        {
            // Insets the rect by 15% of its height on every side. Example: a 100×20 bar gives a
            // 94×14 inner rect at (3, 3).
            return new Rect(
                rect.x + rect.height * 0.15f,
                rect.y + rect.height * 0.15f,
                rect.width - rect.height * 0.30f,
                rect.height * 0.70f);
        }

        /// <summary>
        /// Background texture, then the fill texture tinted with the color
        /// and cut at the fill factor.
        /// </summary>
        private static void DrawBar(Rect rect, float fill, Color color)
        {
            fill = Mathf.Clamp01(fill);
            GUI.color = Color.white;
            if (_back != null)
            {
                GUI.DrawTexture(rect, _back);
            }
            if (_fill == null || fill <= 0f)
            {
                return;
            }
            Rect inner = Inner(rect);
            GUI.color = color;
            // Cutting the fill with a narrower group keeps the texture at full size rather than
            // squeezed. Example: a fill of 0.5 shows its left half.
            Clipped(new Rect(inner.x, inner.y, inner.width * fill, inner.height), inner, _fill);
        }

        /// <summary>
        /// Draws the sprite's frame out of its atlas texture, stretched over
        /// <paramref name="full"/> and clipped to <paramref name="visible"/>.
        /// </summary>
        internal static void DrawSprite(Rect visible, Rect full, Sprite sprite, Color color)
        {
            var texture = sprite.texture;
            if (texture == null)
            {
                return;
            }
            Rect source = sprite.textureRect;
            // These scales map the sprite's frame onto full. The whole texture is then placed so
            // that the frame lands exactly on full.
            float scaleX = full.width / source.width;
            float scaleY = full.height / source.height;
            var area = new Rect(
                full.x - source.x * scaleX,
                full.y - (texture.height - source.yMax) * scaleY,
                texture.width * scaleX,
                texture.height * scaleY);
            GUI.color = color;
            Clipped(visible, area, texture);
        }

        private static void Clipped(Rect visible, Rect full, Texture texture)
        {
            // BeginGroup clips to visible and shifts the origin to it, so the full rect is moved
            // into group coordinates.
            GUI.BeginGroup(visible);
            GUI.DrawTexture(new Rect(full.x - visible.x, full.y - visible.y, full.width, full.height), texture);
            GUI.EndGroup();
        }

        private void DrawDashes(Rect bar, Player player)
        {
            // The movement behaviour holds the dash counters the game itself
            // reads.
            var behaviour = player.GetComponentInChildren<PlayerMovementBehaviour>();
            if (behaviour == null)
            {
                return;
            }

            // A DashAmount of 0 or less draws no dash bar at all.
            int max = behaviour.DashAmount;
            if (max <= 0)
            {
                return;
            }

            // Recharge is taken from the moment CanDash turns false outside a
            // dash, and lasts the dash cooldown.
            int available = Mathf.Clamp(max - behaviour.DashedAmount, 0, max);
            bool busy = !behaviour.CanDash && !behaviour._isDashing;
            // The start time is taken once, on the first busy frame.
            if (busy && !_recharging)
            {
                _recharging = true;
                _rechargeStart = Time.time;
            }
            else if (!busy && Time.time - _rechargeStart >= behaviour.DashCooldown)
            {
                _recharging = false;
            }
            // Example: a 2 s cooldown at 0.5 s in gives a fill of 0.25. A zero cooldown leaves the
            // fill at 0.
            float charge = _recharging && behaviour.DashCooldown > 0f
                ? Mathf.Clamp01((Time.time - _rechargeStart) / behaviour.DashCooldown)
                : 0f;

            if (_recharging)
            {
                DrawBar(bar, charge, Recharge);
            }
            else
            {
                // Outside a recharge the bar is full while any dash is left, and empty otherwise.
                DrawBar(bar, available > 0 ? 1f : 0f, Dash);
            }

            Image image = _canvas?.dashElement?.dashImage;
            if (image == null || image.sprite == null)
            {
                return;
            }

            Sprite sprite = image.sprite;
            Rect inner = Inner(bar);
            // The bar is divided into nine slots for the icons.
            float slot = bar.width / 9f;
            float margin = bar.height * 0.15f;
            float spacing = bar.height * 0.10f;

            // max - 1 icons are drawn, starting from the second dash.
            for (int index = 0; index < max - 1; index++)
            {
                // The frame is wider than its slot: spread by the element's
                // 0.65 factor and moved back by part of its overflow.
                float cell = slot / 0.65f;
                float first = inner.x + margin + slot * 0.175f;
                var place = new Rect(
                    first + index * (slot + spacing) - cell * 0.175f,
                    bar.y + bar.height * 0.06f,
                    cell,
                    bar.height);

                // Icon i is lit only when at least i + 2 dashes are left and no recharge is
                // running. Example: max 3 with 2 left lights icon 0 and dims icon 1.
                bool unavailable = _recharging || available < index + 2;
                Color color = image.color;
                if (unavailable)
                {
                    // Unavailable icons are dimmed to 30% brightness and 80% alpha.
                    color = new Color(color.r * 0.3f, color.g * 0.3f, color.b * 0.3f, color.a * 0.8f);
                }
                DrawSprite(place, place, sprite, color);
            }
        }

        public void Restore()
        {
            try
            {
                if (_group != null)
                {
                    _group.localScale = _savedScale;
                }
            }
            catch (Exception e)
            {
                // The group may already be gone with its scene.
                SwarmKitLog.Debug("Restauration de l'affichage : " + e.Message);
            }

            // Forget runs even after a failure, so Draw stops and the next Hide saves a fresh
            // scale.
            Forget();
        }

        public void Forget()
        {
            _canvas = null;
            _group = null;
        }

        /// <summary>
        /// The direct child of the top that the node stems from.
        /// </summary>
        private static Transform GroupOf(Transform node, Transform top)
        {
            // Walks up from node and returns the ancestor whose parent is top. Returns null when
            // node is not below top, including when node is top itself.
            for (Transform walk = node; walk != null; walk = walk.parent)
            {
                if (walk.parent == top)
                {
                    return walk;
                }
            }

            return null;
        }

        private void Problem(string message)
        {
            // A message is logged only when it differs from the previous one.
            if (_lastProblem == message)
            {
                return;
            }

            _lastProblem = message;
            SwarmKitLog.Warn("Affichage première personne : " + message);
        }
    }
}
