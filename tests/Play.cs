using System;
using System.IO;
using System.Linq;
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
    public static string Saves(int started = 0, int setup = 0, bool message = true, bool visited = true, bool conversations = true, Keys mask = Keys.X) =>
        "[Settings]\nenable_conversations_between_m_and_l=" + conversations + "\nenable_disable_hotkey=121\ncancel_mission_no_shift_hotkey=46\nput_on_mask_hotkey=" + (int)mask + "\n"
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
        // Relative paths such as "scripts/StoryModeHeistsData.ini" in Saved resolve against this
        // folder.
        Directory.SetCurrentDirectory(Dir);
        // Stopped here, while the field still holds the previous game's timer, because the
        // initializers below reset static fields.
        DaddysLittleGirl_S3._timer.Stop();
        Host = new ScriptHost();
        foreach (Type t in typeof(MoreHeists).Assembly.GetTypes())
        {
            // Rerunning every type initializer sets the mod's static fields back to a fresh start.
            // This must happen before Host.Load so the scripts are built on the reset state.
            t.TypeInitializer?.Invoke(null, null);
        }
        Host.Load(typeof(MoreHeists).Assembly.Location);
    }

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
        // Only the count is kept, so the next call returns lines added after this one.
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

    // A game whose saved progress is at the given setup, continued at Lester's desk.
    public static Play Continue(int setup, Keys mask = Keys.X)
    {
        var play = new Play(data: Saves(1, setup, conversations: false, mask: mask));
        play.AtDesk();
        play.Key(Keys.Return);
        play.Frames();
        return play;
    }

    public static void Seat(Vehicle vehicle, params Ped[] peds)
    {
        foreach (Ped p in peds)
        {
            // Seat -1 puts the player in the driver's seat; -2 puts the others in any free seat.
            p.SetIntoVehicle(vehicle, p == Player ? -1 : -2);
        }
    }

    // The player gets out of whatever they drive and goes far away.
    public void Leave(Vector3 place)
    {
        GoTo(place + new Vector3(0, 150, 0));
    }

    public void Dispose()
    {
        Host.Quit();
        DaddysLittleGirl_S3._timer.Stop();
        // Leaves Dir first, because Windows will not delete the current directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        if (!Keep)
        {
            Directory.Delete(Dir, true);
        }
    }
}
