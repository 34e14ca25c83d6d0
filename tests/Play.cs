using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GTA;
using GTA.Math;

// One game, in a game folder of its own: the stand-in's loader creates the mod's scripts from StoryModeHeists.dll,
// after the mod's static state is set back to what a fresh start of the game has.
sealed class Play : IDisposable
{
    public readonly ScriptHost Host;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "smh-" + Guid.NewGuid().ToString("N"));
    public bool Keep;
    int mark;

    // A data file with the default settings and the given progress.
    public static string Saves(int started = 0, int setup = 0, bool message = true, bool visited = true, bool conversations = true) =>
        "[Settings]\nenable_conversations_between_m_and_l=" + conversations + "\nenable_disable_hotkey=121\ncancel_mission_no_shift_hotkey=46\nput_on_mask_hotkey=88\n"
        + "[Savings]\nheist_started_by_player=" + started + "\ncurrent_heist_setup_mission=" + setup + "\nhas_received_text_message=" + message + "\nhas_completed_first_time_run=" + visited + "\n";

    public Play(bool locale = true, string data = null, string dir = null)
    {
        Dir = dir ?? Dir;
        Directory.CreateDirectory(Path.Combine(Dir, "scripts"));
        if (locale)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoryModeHeistsLocale.ini"), Path.Combine(Dir, "scripts", "StoryModeHeistsLocale.ini"), true);
        }
        if (data != null)
        {
            File.WriteAllText(Path.Combine(Dir, "scripts", "StoryModeHeistsData.ini"), data);
        }
        Directory.SetCurrentDirectory(Dir);
        Host = new ScriptHost();
        StopTimer();
        foreach (Type t in typeof(MoreHeists).Assembly.GetTypes())
        {
            t.TypeInitializer?.Invoke(null, null);
        }
        Host.Load(typeof(MoreHeists).Assembly.Location);
    }

    // Setup 3's real-time timer, apart so that its class is first set up once the game is there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void StopTimer() => DaddysLittleGirl_S3._timer.Stop();

    public static Ped Player => Game.Player.Character;

    public void Key(Keys keys) => Host.KeyPress(keys);

    public void Frames(int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            Host.Frame();
        }
    }

    public void Wait(int ms) => Host.Wait(ms);

    // Walks (or drives) the player to a place, and lets one frame pass there.
    public void GoTo(Vector3 place)
    {
        ((Entity)Player.CurrentVehicle ?? Player).Position = place;
        Frames();
    }

    // What the player was shown since the last call, in order.
    public string[] Shown()
    {
        string[] lines = Host.Seen.Skip(mark).ToArray();
        mark = Host.Seen.Count;
        return lines;
    }

    public string Saved(string key) => new IniHandler.IniFile("scripts/StoryModeHeistsData.ini").Read("Savings", key);

    // Enables the mod (F10 in the data files here) and walks to Lester's desk.
    public void AtDesk()
    {
        Key(Keys.F10);
        GoTo(MoreHeists.Lester.Position + new Vector3(1, 0, 0));
    }

    public void Dispose()
    {
        Host.Quit();
        StopTimer();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        if (!Keep)
        {
            Directory.Delete(Dir, true);
        }
    }
}
