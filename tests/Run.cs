// A session of the mod in the stand-in host, with the player's settings written to its file and
// the console kept for the log. The mod holds static state, so tests run one at a time.
using Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Run : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new();
    public readonly Host Host;

    public Run(string settings = "Enabled = true\nSmoothTransition = false\n")
    {
        Directory.CreateDirectory("UserData");
        File.WriteAllText("UserData/MelonPreferences.cfg", "[SwarmKit_FirstPerson]\n" + settings);
        Console.SetOut(_log);
        Host = new Host();
    }

    public StandInScene Scene => Host.Scene;
    public Transform View => Scene.Camera.transform;
    public string Log => _log.ToString();

    public void Seconds(float seconds) => Host.Step((int)Math.Round(seconds * 60f));

    public void Press(KeyCode key)
    {
        Input.KeysDown.Add(key);
        Host.Step();
    }

    /// <summary>Moves the mouse for one frame.</summary>
    public void Mouse(float x, float y)
    {
        Input.Axes["Mouse X"] = x;
        Input.Axes["Mouse Y"] = y;
        Host.Step();
        Input.Axes["Mouse X"] = Input.Axes["Mouse Y"] = 0f;
    }

    public int Count(string text) => Log.Split(text).Length - 1;

    public static void Near(Vector3 expected, Vector3 actual)
        => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} attendu, {actual} obtenu");

    public void Dispose()
    {
        Host.Quit();
        Console.SetOut(_console);
    }
}
