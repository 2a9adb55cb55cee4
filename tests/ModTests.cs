/*
 * Runs the mod inside the stub host through the Run helper and checks its behaviour from the
 * outside. The checks go through the console log, the FirstPersonMod settings and the stub text
 * store. Each test builds a fresh Run, optionally from a preferences text, and moves the clock or
 * presses keys through it. The diagnostics test instead drives RunDiagnostics directly with its
 * own logger.
 */
using Il2CppI2.Loc;
using MelonLoader;
using SwarmKit.FirstPerson.Models;
using SwarmKit.FirstPerson.Services;

public class ModTests
{
    [Fact]
    public void Settings_come_from_the_file_and_debug_entries_are_forced()
    {
        // The file asks for LockCursor, HidePlayerModel and RelocateHud off, HudScale 2.0 and
        // LogRunEvents on, yet the asserts below expect all of these at fixed values. For example,
        // HudScale 2.0 in the file still gives a scale of 1.
        using var run = new Run("Enabled = true\nView = \"Normalized\"\nFieldOfView = 95.5\nLockCursor = false\n"
            + "HidePlayerModel = false\nRelocateHud = false\nHudScale = 2.0\nLogRunEvents = true\n");
        run.Seconds(1);

        Assert.Equal(CameraView.Normalized, FirstPersonMod.Camera.View);
        Assert.Equal(95.5f, FirstPersonMod.Camera.FieldOfView);
        Assert.True(FirstPersonMod.Look.LockCursor);
        Assert.True(FirstPersonMod.Camera.HidePlayerModel);
        Assert.True(FirstPersonMod.Hud.Enabled);
        Assert.Equal(1f, FirstPersonMod.Hud.Scale);
        // No event line is expected, even with LogRunEvents = true in the file.
        Assert.DoesNotContain("événement", run.Log);
        Assert.Contains("[SwarmKit FirstPerson] Vue première personne chargée — passage automatique activé, "
            + "F6 pour basculer.", run.Log);
    }

    [Fact]
    public void Texts_are_published_once_in_French_and_English_into_the_first_source()
    {
        using var run = new Run();
        var source = run.Scene.Source;
        // The source built by Run has three language slots, and the third receives the English
        // text just as the first does.
        Assert.Equal(["Field of view", "Champ de vision", "Field of view"],
            source.GetTermData("Mods/SwarmKit_FirstPerson/FieldOfView/Name").Languages);
        Assert.Equal("Champ de vision en degrés. 60 = étroit, 100 = très large.",
            source.GetTermData("Mods/SwarmKit_FirstPerson/FieldOfView/Description").Languages[1]);
        Assert.Equal(["First person", "Première personne", "First person"],
            source.GetTermData("Mods/SwarmKit_FirstPerson/Name").Languages);
        // Two terms, Name and Description, for each of 19 settings, plus the mod's own Name term,
        // give 39 terms.
        Assert.Equal(2 * 19 + 1, source.mTerms.Count);

        // Marks a term, then loads another scene: the count and the mark must survive, so a source
        // that already holds the texts is not written again.
        source.mTerms[0].Languages[0] = "kept";
        run.Host.Mod.OnSceneWasLoaded(2, "Lobby");
        Assert.Equal(2 * 19 + 1, source.mTerms.Count);
        Assert.Equal("kept", source.mTerms[0].Languages[0]);

        // No source yet: nothing, and the next scene publishes.
        LocalizationManager.Sources.Clear();
        run.Host.Mod.OnSceneWasLoaded(3, "Adventure");
        var later = new LanguageSourceData { mLanguages = { new LanguageData { Name = "French" } } };
        LocalizationManager.Sources.Add(later);
        run.Host.Mod.OnSceneWasLoaded(4, "Adventure");
        Assert.Equal("Activée", later.GetTermData("Mods/SwarmKit_FirstPerson/Enabled/Name").Languages[0]);
    }

    [Fact]
    public void The_probe_reports_the_four_patches_once()
    {
        using var run = new Run();
        run.Host.Mod.OnSceneWasLoaded(2, "Lobby");

        // Each of the four patches is reported exactly once after a scene load.
        foreach (var label in new[] { "caméra", "visée", "déplacement", "affichage" })
            Assert.Equal(1, run.Count($"Patch « {label} » actif (1)."));
        Assert.DoesNotContain("[ERROR]", run.Log);
    }

    [Fact]
    public void The_toggle_key_flips_the_request_and_never_writes_Enabled()
    {
        // "f7" must select F7 whatever its case, and F6 then does nothing. Each press flips the
        // request, and the log says the saved preference is unchanged.
        using (var run = new Run("ToggleKey = \"f7\"\n"))
        {
            run.Press(KeyCode.F6);
            Assert.False(FirstPersonMod.Camera.Enabled);
            run.Press(KeyCode.F7);
            Assert.True(FirstPersonMod.Camera.Enabled);
            Assert.Contains("Vue subjective : demandée (préférence inchangée : manuelle).", run.Log);
            run.Press(KeyCode.F7);
            Assert.False(FirstPersonMod.Camera.Enabled);
            Assert.Contains("Vue subjective : retirée (préférence inchangée : manuelle).", run.Log);
        }

        // With a key name that matches no key, F6 still toggles.
        using (var run = new Run("ToggleKey = \"foo\"\n"))
        {
            run.Press(KeyCode.F6);
            Assert.True(FirstPersonMod.Camera.Enabled);
        }
    }

    [Fact]
    public void The_waiting_reason_is_logged_every_5_s_a_limited_number_of_times()
    {
        // With a 100 s delay, the first line comes at 5.1 s with 95 s left, and then one comes
        // every 5 s. By 90.1 s that would be 18 lines, but 12 are expected, so the count is
        // capped.
        using var run = new Run("Enabled = true\nActivationDelay = 100\n");
        const string line = "Vue subjective en attente : attente du délai d'activation, encore";

        run.Seconds(4.9f);
        Assert.Equal(0, run.Count(line));
        run.Seconds(0.2f);
        Assert.Contains($"{line} 95 s.", run.Log);
        run.Seconds(5f);
        Assert.Equal(2, run.Count(line));
        run.Seconds(80f);
        Assert.Equal(12, run.Count(line));
    }

    [Fact]
    public void Run_diagnostics_log_a_hit_a_death_and_the_end_of_the_run()
    {
        using var run = new Run();
        // Tick is polled after each change to the player: health 60, then death, then the
        // destroyed player object, which must read as the end of the run.
        using var diagnostics = new RunDiagnostics(new MelonLogger.Instance("Diagnostic"));
        diagnostics.Subscribe();

        run.Scene.Player.CurrentHealth = 60f;
        diagnostics.Tick();
        run.Scene.Player.IsDead = true;
        diagnostics.Tick();
        UnityEngine.Object.Destroy(run.Scene.Player.gameObject);
        diagnostics.Tick();

        Assert.Contains("vie 60 / 100", run.Log);
        Assert.Contains("mort du joueur", run.Log);
        Assert.Contains("fin du run", run.Log);
    }
}
