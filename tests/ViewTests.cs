using Il2CppContent.Scripts.Zenject.Services.InputManager.Scripts;

public class ViewTests
{
    [Fact]
    public void After_the_delay_the_camera_stands_at_the_eye_and_the_model_is_hidden()
    {
        using (var run = new Run("Enabled = true\nSmoothTransition = false\nEyeOffset = 0.2\n"
            + "ForwardOffset = 0.5\nFieldOfView = 200\n"))
        {
            // 2.95 s is 177 frames, just short of 3 s, so the game's view and its 40 degree field
            // of view remain.
            run.Seconds(2.95f);
            Assert.False(FirstPersonMod.Camera.IsActive);
            Assert.Equal(40f, run.Scene.Camera.fieldOfView);

            run.Seconds(0.1f);
            // The eye sits at (2, 1.6, 3); EyeOffset lifts it 0.2 and ForwardOffset moves it 0.5
            // along z.
            Run.Near(new Vector3(2f, 1.6f + 0.2f, 3f + 0.5f), run.View.position);
            // FieldOfView = 200 is configured, yet 140 is expected.
            Assert.Equal(140f, run.Scene.Camera.fieldOfView);
            Assert.True(run.Scene.Mesh.forceRenderingOff);
        }

        using (var run = new Run("Enabled = true\nSmoothTransition = false\nView = \"Normalized\"\n"))
        {
            run.Seconds(3.1f);
            Assert.Equal(0.5f + 1.5f, run.View.position.y, 3);
        }

        // A delay under 3 s is raised to 3 s, with one warning; the default move takes 0.5 s.
        using (var run = new Run("Enabled = true\nActivationDelay = 1\n"))
        {
            // 174 frames is still before the raised 3 s delay, and the warning appears once rather
            // than every frame.
            run.Seconds(2.9f);
            Assert.False(FirstPersonMod.Camera.IsActive);
            Assert.Equal(1, run.Count("ActivationDelay = 1 s est en dessous du minimum"));
            // At 3.25 s the 0.5 s move is half done, so the height only has to lie well between
            // the eye at 1.6 and the game camera's 12.
            run.Seconds(0.35f);
            Assert.InRange(run.View.position.y, 2f, 11f);
            // At 3.65 s the move is over and the view rests at eye height.
            run.Seconds(0.4f);
            Assert.Equal(1.6f, run.View.position.y, 3);
        }
    }

    [Fact]
    public void Death_a_revive_a_toggle_and_a_scene_change_give_the_view_back()
    {
        using var run = new Run("Enabled = true\nSmoothTransition = false\nReviveDelay = 4\n");
        run.Seconds(3.1f);
        Assert.True(FirstPersonMod.Camera.IsActive);

        // Death restores the game's position, field of view and visible model on the very next
        // step.
        run.Scene.Player.IsDead = true;
        run.Host.Step();
        Assert.False(FirstPersonMod.Camera.IsActive);
        Assert.Equal(40f, run.Scene.Camera.fieldOfView);
        Run.Near(new Vector3(2f, 12f, -5f), run.View.position);
        Assert.False(run.Scene.Mesh.forceRenderingOff);

        run.Scene.Player.IsDead = false;
        // With ReviveDelay = 4, first person is still off at 3.9 s after the revive and back on at
        // 4.1 s.
        run.Seconds(3.9f);
        Assert.False(FirstPersonMod.Camera.IsActive);
        run.Seconds(0.2f);
        Assert.True(FirstPersonMod.Camera.IsActive);

        run.Press(KeyCode.F6);
        Assert.False(FirstPersonMod.Camera.IsActive);
        Assert.Equal(40f, run.Scene.Camera.fieldOfView);
        run.Press(KeyCode.F6);
        Assert.True(FirstPersonMod.Camera.IsActive);

        // Calling the unload handler directly must restore the view as death does.
        run.Host.Mod.OnSceneWasUnloaded(1, "Adventure");
        Assert.False(FirstPersonMod.Camera.IsActive);
        Assert.Equal(40f, run.Scene.Camera.fieldOfView);
        Assert.False(run.Scene.Mesh.forceRenderingOff);
    }

    [Fact]
    public void The_watchdog_gives_the_view_back_when_the_camera_patch_stops()
    {
        using var run = new Run();
        run.Seconds(3.1f);
        // Only the frame count and OnUpdate advance, without Host.Step; after six such frames
        // first person must end.
        for (var frame = 0; frame < 6; frame++)
        {
            Time.frameCount++;
            run.Host.Mod.OnUpdate();
        }
        Assert.False(FirstPersonMod.Camera.IsActive);
        Assert.Equal(40f, run.Scene.Camera.fieldOfView);
    }

    [Fact]
    public void After_an_evolution_the_eye_is_measured_again_and_the_new_model_hidden()
    {
        using var run = new Run();
        run.Seconds(3.1f);
        run.Scene.Player.IsEvolving = true;
        run.Host.Step();

        // The new model has no head bone: the eye is estimated a little below its top.
        run.Scene.Mesh.bones = [];
        // Centre y 1 and height 2 put the top at y 2, so the eye is expected at 1.8.
        run.Scene.Mesh.bounds = new Bounds(new Vector3(2f, 1f, 3f), new Vector3(1f, 2f, 1f));
        // A renderer parented under the mesh must be hidden along with it.
        var horn = new GameObject("Horn").AddComponent<SkinnedMeshRenderer>();
        horn.transform.parent = run.Scene.Mesh.transform;
        run.Scene.Player.IsEvolving = false;
        run.Host.Step();

        Assert.Equal(2f - 0.2f, run.View.position.y, 3);
        Assert.True(horn.forceRenderingOff);
        Assert.True(run.Scene.Mesh.forceRenderingOff);
    }

    [Fact]
    public void The_mouse_turns_the_view_and_the_cursor_follows_the_pause()
    {
        using (var run = new Run("Enabled = true\nSmoothTransition = false\nMouseSensitivity = 2\n"))
        {
            run.Seconds(3.1f);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // Sensitivity 2 turns (10, 5) into 20 degrees of yaw and an upward pitch, Euler x -10.
            run.Mouse(10f, 5f);
            Run.Near(Quaternion.Euler(-10f, 20f, 0f) * Vector3.forward, run.View.forward);

            // A time scale of 0 frees the cursor, and mouse movement then leaves the view
            // unchanged.
            Time.timeScale = 0f;
            run.Host.Step();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            run.Mouse(10f, 0f);
            Run.Near(Quaternion.Euler(-10f, 20f, 0f) * Vector3.forward, run.View.forward);

            Time.timeScale = 1f;
            run.Host.Step();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        using (var run = new Run("Enabled = true\nSmoothTransition = false\nMouseSensitivity = 2\nInvertY = true\n"))
        {
            run.Seconds(3.1f);
            // InvertY flips the pitch sign, so the same 5 gives Euler x +10.
            run.Mouse(0f, 5f);
            Run.Near(Quaternion.Euler(10f, 0f, 0f) * Vector3.forward, run.View.forward);
        }
    }

    [Fact]
    public void The_right_stick_turns_the_view_for_a_controller_only()
    {
        using var run = new Run("Enabled = true\nSmoothTransition = false\nStickSpeed = 60\n");
        run.Seconds(3.1f);
        var service = run.Scene.Movement.InputManagerService;
        service.RewiredPlayer.Axes["AimHorizontal"] = 1f;

        // With the default controller type the stick is ignored.
        run.Seconds(0.5f);
        Run.Near(Vector3.forward, run.View.forward);

        service.CurrentControllerTypeForGameplay = InputManagerService.ControllerType.Xbox;
        // StickSpeed 60 at full deflection turns 60 degrees over 60 frames.
        run.Seconds(1f);
        Run.Near(Quaternion.Euler(0f, 60f, 0f) * Vector3.forward, run.View.forward);
    }
}
