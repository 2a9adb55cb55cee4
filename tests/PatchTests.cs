/*
 * Checks what the mod's patches do to the game's movement, aim and HUD once first person is in
 * effect, after the 3.1 s these tests wait. Input is fed through the Run host's aim, move and
 * mouse values. The results are read from the player's movement component, the bar group's scale
 * and the GUI.Drawn list kept by the stub.
 */
using Il2CppContent.Scripts.Movement;
using Il2CppMultiplayer.Scripts.Instances;

public class PatchTests
{
    [Fact]
    public void The_aim_follows_the_look_for_the_local_player_only()
    {
        using var run = new Run();
        run.Host.Aim = new Vector2(1f, 0f);
        run.Seconds(3.1f);
        // The host aims along (1, 0), but the aim comes out as the camera's forward.
        Run.Near(Vector3.forward, run.Scene.Movement.AimDirection);

        // A player that is not local keeps its own aim and movement unchanged.
        var remote = new GameObject("Remote").AddComponent<CoopPlayer>();
        remote.IsLocalPlayer = false;
        var movement = remote.gameObject.AddComponent<PlayerMovementBehaviour>();
        movement.Player = remote;
        movement.SetAimDirection(new Vector2(1f, 0f));
        movement.SetMovementDirection(new Vector2(1f, 0f));
        Run.Near(new Vector3(1f, 0f, 0f), movement.AimDirection);
        Assert.Equal(1f, movement.MovementDirection.x);
        UnityEngine.Object.Destroy(remote.gameObject);
    }

    [Fact]
    public void Movement_is_turned_to_the_heading_when_camera_relative()
    {
        using (var run = new Run())
        {
            run.Seconds(3.1f);
            // This mouse turn is a quarter turn to the right, so forward input (0, 1) comes out as
            // (1, 0).
            run.Mouse(36f, 0f);
            run.Host.Move = new Vector2(0f, 1f);
            run.Host.Step();
            Assert.Equal(1f, run.Scene.Movement.MovementDirection.x, 3);
            Assert.Equal(0f, run.Scene.Movement.MovementDirection.y, 3);
        }

        using (var run = new Run("Enabled = true\nSmoothTransition = false\nCameraRelativeMovement = false\n"))
        {
            run.Seconds(3.1f);
            run.Mouse(36f, 0f);
            run.Host.Move = new Vector2(0f, 1f);
            run.Host.Step();
            // With camera-relative movement off, the same turn leaves the input unturned, so x
            // stays 0.
            Assert.Equal(0f, run.Scene.Movement.MovementDirection.x);
        }
    }

    [Fact]
    public void The_bars_move_to_the_top_left_while_first_person_is_active()
    {
        using var run = new Run();
        run.Scene.Player.CurrentHealth = 42f;
        run.Seconds(3.1f);

        // The game's bar group is scaled to zero while the mod draws its own bars with GUI.
        Run.Near(Vector3.zero, run.Scene.BarGroup.localScale);
        var label = Assert.Single(GUI.Drawn, d => d.Kind == "label");
        Assert.Equal("42 / 100", label.Text);
        var health = GUI.Drawn.Find(d => d.Color.g > 0.9f && d.Color.r < 0.8f);
        // The full bar width is the label width less 0.3 times its height. The fill is 0.42 of
        // that width for health 42 out of 100.
        Assert.Equal(0.42f, health.Rect.width / (label.Rect.width - label.Rect.height * 0.3f), 3);
        Assert.Contains(GUI.Drawn, d => d.Kind == "texture" && d.Color.r > 0.8f && d.Color.b < 0.4f);
        Assert.Equal(2, GUI.Drawn.Count(d => d.Text == "dash"));

        // Toggling off restores scale one, and nothing is drawn on the next step.
        run.Press(KeyCode.F6);
        run.Host.Step();
        Run.Near(Vector3.one, run.Scene.BarGroup.localScale);
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void A_marker_shows_where_the_player_stands_when_it_is_in_front()
    {
        using var run = new Run();
        run.Seconds(3.1f);
        Assert.DoesNotContain(GUI.Drawn, d => d.Text == "white");

        // Looking 40 down brings the player in front of the camera. The marker is centred on the
        // projected feet, with y flipped because GUI measures from the top.
        run.Mouse(0f, -40f);
        var marker = Assert.Single(GUI.Drawn, d => d.Text == "white");
        Vector3 feet = run.Scene.Camera.WorldToScreenPoint(run.Scene.Player.transform.position);
        Assert.Equal(feet.x, marker.Rect.x + marker.Rect.width / 2, 2);
        Assert.Equal(Screen.height - feet.y, marker.Rect.y + marker.Rect.height / 2, 2);
    }
}
