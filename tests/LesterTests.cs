/*
 * These tests drive the mod through Lester's side of the game, each in its own Play: the first
 * text after enabling, the first visit to his house, the desk menu, starting, continuing,
 * cancelling and clearing the heist, replacing Lester and his car, and the coordinate note. Most
 * tests seed the data file with Play.Saves and enable the mod with F10, the hotkey those files
 * hold. They then step frames or game time and compare what Play.Shown returns with what
 * Play.Saved reads back from the Savings section. Shown only returns what appeared since its
 * previous call, so a bare call to it discards earlier output.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

public class LesterTests
{
    [Fact]
    public void FirstContactTextsMichaelOnceAndNotTheOthers()
    {
        // With no data given, the mod writes its default data file itself, and the player keeps
        // the model the game starts with, for which a Michael text is expected.
        using (var play = new Play())
        {
            play.Key(Keys.F10);
            // Advances game time by 21000 ms so the delayed first contact has run before anything
            // is checked.
            play.Wait(21000);
            string[] shown = play.Shown();
            Assert.Contains("text message from Lester (Heists): Michael, it's Lester. I've got some work for you, the kind that pays. Come by my place in El Burro Heights.", shown);
            Assert.Contains("notification: Lester has work for you. Go to his ~g~hideout~w~ to hear him out.", shown);
            // Keeps only blip lines and cuts each after the first space past index 6, so "blip #3
            // sprite: Heist" becomes "sprite: Heist". The order proves the blip flashes and then
            // stops.
            Assert.Equal(new[] { "sprite: Heist", "color: Green", "flashing: True", "flashing: False" }, shown.Where(l => l.StartsWith("blip #")).Select(l => l.Substring(l.IndexOf(' ', 6) + 1)));
            Assert.Equal("True", play.Saved("has_received_text_message"));
        }
        // A second game in a fresh folder, so the saved flag starts from the defaults again.
        using (var play = new Play())
        {
            Play.Player.Model = PedHash.Franklin;
            play.Key(Keys.F10);
            play.Wait(21000);
            Assert.DoesNotContain(play.Shown(), l => l.StartsWith("text message"));
            Assert.Equal("False", play.Saved("has_received_text_message"));
        }
    }

    [Fact]
    public void TheFirstVisitRunsFromTheDoorToTheCameraTour()
    {
        // visited: false leaves the first-time run undone, so reaching the door starts it.
        using (var play = new Play(data: Play.Saves(visited: false)))
        {
            play.Key(Keys.F10);
            play.Frames();
            // Only the prefix is compared; the rest of the marker's arguments are left free.
            Assert.Contains(play.Shown(), l => l.StartsWith("native DRAW_MARKER(2, 1274.726, -1721.002"));
            play.GoTo(MoreHeists.LesterHomeDoor);
            // Each GoTo lets one frame pass at the new place, first at the door and then inside.
            play.GoTo(new Vector3(1274.592f, -1715.4f, 54.77146f));
            string[] said = play.Shown().Where(l => l.StartsWith("subtitle: ")).ToArray();
            // The scene must produce exactly 19 subtitles; only the first and the last (index 18)
            // are compared by text.
            Assert.Equal(19, said.Length);
            Assert.Equal("subtitle: Michael - 'Lester, it's me. Open up.'", said[0]);
            Assert.Equal("subtitle: Lester - 'Let's get her back.'", said[18]);
            // Host.Seen is the whole log rather than the part since the last Shown, so this checks
            // the camera order across the entire game.
            Assert.Equal(new[] { "rendering camera #5", "rendering camera #6", "rendering the gameplay camera" }, play.Host.Seen.Where(l => l.StartsWith("rendering")));
            Assert.Contains("native SET_PLAYER_CONTROL(player, True, 0)", play.Host.Seen);
            Assert.Equal("True", play.Saved("has_completed_first_time_run"));
        }
    }

    /// <summary>
    /// The cases cover no heist started, a heist started at setup 4, a heist past its last setup
    /// (6), and a player who is not Michael.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "Michael", "notification: ~g~Available heists:~w~\n\n~b~Daddy's Little Girl~w~ - [E]")]
    [InlineData(1, 4, "Michael", "notification: ~g~Continue heist:~w~\n\n~b~Daddy's Little Girl~w~\nSetup: ~b~Buzzard\n\n~w~Press [Enter]")]
    [InlineData(1, 6, "Michael", "notification: ~y~StoryModeHeists~w~\n\nThanks for playing my ~b~Story Mode Heists~w~ mod.")]
    [InlineData(0, 0, "Trevor", "notification: ~r~An error occured:~w~\nYou need to be ~b~Michael~w~ to play this mod.")]
    public void AtTheDeskLesterShowsWhatThereIsToDo(int started, int setup, string model, string shown)
    {
        using (var play = new Play(data: Play.Saves(started, setup)))
        {
            Play.Player.Model = (PedHash)Enum.Parse(typeof(PedHash), model);
            play.AtDesk();
            play.Frames();
            // Assert.Single with a value requires exactly one shown line equal to it, so the menu
            // must not repeat within the frame.
            Assert.Single(play.Shown(), shown);
            play.Key(Keys.E);
            // Whether E brings up the accept prompt is expected to depend on started alone.
            Assert.Equal(started == 0, play.Shown().Contains("notification: ~g~Daddy's Little Girl~w~\nPress [Enter] to accept."));
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EnterStartsTheHeistForItsSetupCost(bool conversations)
    {
        using (var play = new Play(data: Play.Saves(conversations: conversations)))
        {
            play.AtDesk();
            play.Key(Keys.E);
            play.Key(Keys.Return);
            play.Frames();
            string[] shown = play.Shown();
            // The balance after the setup cost is charged; the next test's error names that cost
            // as $100000.
            Assert.Contains("money: $400000", shown);
            // Lester's spoken line appears only when conversations are enabled in the data file,
            // while the mission texts below appear either way.
            Assert.Equal(conversations, shown.Contains("subtitle: Lester - 'First we need to know who we're dealing with.'"));
            Assert.Contains("text: SETUP", shown);
            Assert.Contains("text: Daddy's Little Girl - Observe", shown);
            Assert.Contains("subtitle: Go to the ~y~gang member's~w~ hangout.", shown);
            Assert.Equal("1", play.Saved("current_heist_setup_mission"));
        }
    }

    [Fact]
    public void WithoutTheSetupCostTheHeistDoesNotStart()
    {
        using (var play = new Play(data: Play.Saves()))
        {
            play.AtDesk();
            // One dollar below the $100000 the heist needs.
            Game.Player.Money = 99999;
            play.Key(Keys.E);
            // Discards what E produced, so the assertion below sees only Enter's result.
            play.Shown();
            play.Key(Keys.Return);
            play.Frames();
            Assert.Equal(new[] { "notification: ~r~Error:~w~\nYou do not have ~g~$100000~w~ available to start this heist." }, play.Shown());
            Assert.False(MoreHeists.InMission);
        }
    }

    [Fact]
    public void EnterContinuesTheHeistWithTheSavedSetup()
    {
        // started 1 with setup 2 saved, so Enter alone continues without E being pressed first.
        using (var play = new Play(data: Play.Saves(1, 2)))
        {
            play.AtDesk();
            play.Key(Keys.Return);
            play.Frames();
            string[] shown = play.Shown();
            Assert.Contains("subtitle: Lester - 'Their hideout is down at the docks, and they're armed to the teeth.'", shown);
            Assert.Contains("text: Daddy's Little Girl - SWAT", shown);
            Assert.Contains("subtitle: Intercept the ~b~NOOSE convoy~w~.", shown);
            // Continuing setup 2 spawns a Franklin ped.
            Assert.Contains(shown, l => l.StartsWith("+ ped #") && l.Contains(" Franklin at "));
        }
    }

    [Fact]
    public void ShiftAndTheCancelHotkeyCancelTheMission()
    {
        using (var play = new Play(data: Play.Saves(1, 2, conversations: false)))
        {
            play.AtDesk();
            play.Key(Keys.Return);
            play.Frames();
            // Kept before the cancel so its removal can be checked afterwards.
            Vehicle truck = DaddysLittleGirl_S2.ConvoyCars[0];
            // Delete is 46, the data file's cancel_mission_no_shift_hotkey, yet alone it must
            // leave the mission running.
            play.Key(Keys.Delete);
            Assert.True(MoreHeists.InMission);
            play.Key(Keys.Delete | Keys.Shift);
            Assert.Contains("subtitle: The heist mission has been ~r~cancelled~w~.", play.Shown());
            // Cancelling ends the mission and deletes both the convoy truck and Franklin.
            Assert.False(MoreHeists.InMission || truck.Exists() || DaddysLittleGirl_S2.franklin.Exists());
        }
    }

    [Theory]
    [InlineData(3, "subtitle: Go to the ~y~meeting point~w~.")]
    [InlineData(4, "subtitle: Go to the ~y~farm~w~.")]
    [InlineData(5, "subtitle: Go to the ~y~factory~w~.")]
    public void ACancelledSetupIsContinuedAfresh(int setup, string start)
    {
        using (var play = Play.Continue(setup))
        {
            // Setup 3 goes to S3's parking spot, while setups 4 and 5 both use S4's.
            play.GoTo(setup == 3 ? DaddysLittleGirl_S3.ParkNearLoc : DaddysLittleGirl_S4.ParkNearLoc);
            play.Frames();
            play.Key(Keys.Delete | Keys.Shift);
            play.GoTo(MoreHeists.Lester.Position);
            play.Key(Keys.Return);
            play.Frames(3);
            string[] shown = play.Shown();
            // After a cancel, continuing must not show the failure screen and must start again at
            // the setup's first objective.
            Assert.DoesNotContain("text: HEIST FAILED", shown);
            Assert.Contains(start, shown);
        }
    }

    [Fact]
    public void AfterTheFinaleCClearsTheProgressAndTheHeistStartsAgain()
    {
        using (var play = new Play(data: Play.Saves(1, 6)))
        {
            play.AtDesk();
            play.Key(Keys.C);
            Assert.Contains("notification: ~y~StoryModeHeists~w~\n\nProgress has been successfully cleared!", play.Shown());
            // C resets both saved progress values to "0".
            Assert.Equal(("0", "0"), (play.Saved("heist_started_by_player"), play.Saved("current_heist_setup_mission")));
            play.Key(Keys.E);
            play.Key(Keys.Return);
            // With progress cleared, E then Enter start the heist again at setup 1.
            Assert.True(MoreHeists.InMission);
            Assert.Equal("1", play.Saved("current_heist_setup_mission"));
        }
    }

    [Fact]
    public void LesterHurtOrRunningAndHisWreckedCarAreReplaced()
    {
        using (var play = new Play(data: Play.Saves()))
        {
            play.Key(Keys.F10);
            Ped lester = MoreHeists.Lester;
            // 150 damage from the player must delete this Lester and put a new one at his desk.
            lester.Damage(150, Play.Player);
            play.Frames();
            Assert.False(lester.Exists());
            Assert.Contains("notification: Lester does not like to be pushed around. He is back at his desk.", play.Shown());
            // Setting running directly must also make a new Lester ped appear on the next frame.
            MoreHeists.Lester.running = true;
            play.Frames();
            Assert.Contains(play.Shown(), l => l.StartsWith("+ ped #") && l.Contains(" Lester at "));

            Vehicle car = MoreHeists.LesterCar;
            // A wrecked car is replaced by a new one, and Lester texts about it.
            car.Damage(1000, Play.Player);
            play.Frames();
            Assert.False(car.Exists());
            Assert.True(MoreHeists.LesterCar.Exists());
            Assert.Contains(play.Shown(), l => l.StartsWith("text message from Lester (Car): "));
        }
    }

    [Fact]
    public void BWritesTheTypedNoteAndThePositionToCoordReport()
    {
        // The report is deleted first so ReadAllLines sees only what this run writes.
        string report = AppDomain.CurrentDomain.BaseDirectory + "/CoordReport.txt";
        File.Delete(report);
        using (var play = new Play(data: Play.Saves()))
        {
            Play.Player.Position = new Vector3(1.5f, -2f, 3f);
            // Supplies the text the note prompt will read.
            Game.NextInput = "Lester's desk";
            play.Key(Keys.B);
            // A blank line, the typed note, then the position as a Vector3 literal with the
            // heading.
            Assert.Equal(new[] { "", "Lester's desk", "new Vector3(1.5f, -2f, 3f) Heading = 0f" }, File.ReadAllLines(report));
        }
    }
}
