/*
 * These tests check how the mod loads and keeps its data file: that the host creates the mod's
 * scripts, that a first run writes the default settings and F10 toggles the mod, and that progress
 * saved by one game is read by the next. They also check that an outdated data file is rebuilt
 * while keeping its progress and known settings, and that every text comes from the locale file.
 * The relative path scripts/StoryModeHeistsData.ini works because Play makes the game folder
 * current.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using Xunit;

public class LoadTests
{
    [Fact]
    public void TheScriptsAreCreatedFromTheModsAssembly()
    {
        using (var play = new Play())
        {
            string[] names = play.Host.Scripts.Select(s => s.GetType().Name).ToArray();
            // Superset allows the host to hold scripts beyond those named here.
            Assert.Superset(new[] { "MoreHeists", "MissionHandler", "DaddysLittleGirl_S1", "DaddysLittleGirl_S2", "DaddysLittleGirl_S3", "DaddysLittleGirl_S4", "DaddysLittleGirl_Finale", "RespawnHandler" }.ToHashSet(), names.ToHashSet());
        }
    }

    [Fact]
    public void FirstRunWritesTheDefaultDataFileAndTheHotkeyEnablesAndDisables()
    {
        using (var play = new Play())
        {
            // 121 is Keys.F10, the key pressed next.
            Assert.Contains("enable_disable_hotkey=121", File.ReadAllText("scripts/StoryModeHeistsData.ini"));
            play.Key(Keys.F10);
            Assert.Contains("subtitle: ~y~StoryModeHeists~w~ has been ~g~enabled~w~!", play.Shown());
            Ped lester = MoreHeists.Lester;
            Assert.Equal(PedHash.Lester, (PedHash)lester.Model.Hash);
            Assert.True(MoreHeists.LesterCar.Exists());

            // Lets the first text arrive before disabling, so the saved flag is True.
            play.Wait(21000);
            play.Key(Keys.F10);
            // Disabling removes both Lester and his car.
            Assert.False(lester.Exists() || MoreHeists.LesterCar.Exists());
            Assert.Equal("True", play.Saved("has_received_text_message"));

            play.Key(Keys.F10);
            play.Host.Quit();
            // Quitting the host while the mod is enabled also removes Lester.
            Assert.False(MoreHeists.Lester.Exists());
        }
    }

    [Fact]
    public void ProgressSavedByOneGameIsReadByTheNext()
    {
        string dir;
        // Keep leaves the folder in place so the next game can reuse it through dir.
        using (var first = new Play() { Keep = true })
        {
            dir = first.Dir;
            first.Key(Keys.F10);
            first.Wait(21000);
        }
        // No data is given, so this game reads the file the first game saved.
        using (var next = new Play(dir: dir))
        {
            next.Key(Keys.F10);
            next.Wait(21000);
            string[] shown = next.Shown();
            Assert.DoesNotContain(shown, l => l.StartsWith("text message"));
            // The text is not sent again, but the heist blip appears.
            Assert.Contains(shown, l => l.StartsWith("blip #") && l.EndsWith("sprite: Heist"));
        }
    }

    /// <summary>
    /// 117 is Keys.F6. A known setting is kept as written, and a missing one takes its default
    /// (F10, conversations True).
    /// </summary>
    [Theory]
    [InlineData("enable_disable_hotkey=117\nenable_conversations_between_m_and_l=False\n", Keys.F6, false)]
    [InlineData("enable_disable_hotkey=117\n", Keys.F6, true)]
    [InlineData("", Keys.F10, true)]
    public void AnOutdatedDataFileIsRebuiltKeepingTheProgress(string settings, Keys hotkey, bool conversations)
    {
        // The file has an unknown key and lacks put_on_mask_hotkey, which makes it outdated.
        using (var play = new Play(data: "[Settings]\n" + settings + "[Savings]\ncrew_member_number_four=1\nheist_started_by_player=1\ncurrent_heist_setup_mission=3\nhas_received_text_message=True\nhas_completed_first_time_run=True\n"))
        {
            string data = File.ReadAllText("scripts/StoryModeHeistsData.ini");
            Assert.DoesNotContain("crew_member_number_four", data);
            Assert.Contains("put_on_mask_hotkey=88", data);
            Assert.Equal("3", play.Saved("current_heist_setup_mission"));
            Assert.Contains("enable_disable_hotkey=" + (int)hotkey, data);
            Assert.Contains("enable_conversations_between_m_and_l=" + conversations, data);
            // HotKeys[0] holds the enable and disable key.
            Assert.Equal((hotkey, 1, 3), (MoreHeists.HotKeys[0], MoreHeists.StartedHeist, MoreHeists.CurrentSetup));
            play.Key(hotkey);
            Assert.True(MoreHeists.ModEnabled);
        }
    }

    [Fact]
    public void WithoutTheLocaleFileEnablingShowsItsErrorAndLeavesTheModOff()
    {
        using (var play = new Play(locale: false))
        {
            play.Key(Keys.F10);
            Assert.Contains("subtitle: ~r~Error: ~w~ The ~b~StoryModeHeistsLocale.ini~w~ file is missing!", play.Shown());
            Assert.False(MoreHeists.ModEnabled);
            play.Wait(21000);
            // With the mod left off, no text arrives even after the wait.
            Assert.DoesNotContain(play.Shown(), l => l.StartsWith("text message"));
        }
    }

    [Fact]
    public void EveryTextComesFromTheLocaleFileAndAMissingKeySaysSo()
    {
        using (var play = new Play())
        {
            play.Key(Keys.F10);
            string src = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../src");
            // Collects every getLang call in the sources whose section and key are literal words.
            var keys = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "getLang\\(\"(\\w+)\", \"(\\w+)\"").Cast<Match>()).ToList();
            // Guards against the pattern matching nothing, which would let the loop pass
            // vacuously.
            Assert.True(keys.Count > 200);
            foreach (Match m in keys)
            {
                // The extra "x" fills any placeholder a text may have.
                Assert.DoesNotContain("Locale error", MoreHeists.locale.getLang(m.Groups[1].Value, m.Groups[2].Value, "x"));
            }
            Assert.Equal("Locale error: Could not find 'Setup_1' => 'setup_1_line_9'", MoreHeists.locale.getLang("Setup_1", "setup_1_line_9"));
            // The argument is put into the text, here as the vehicle name.
            Assert.Equal("The Buzzard was destroyed.", MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "Buzzard"));
        }
    }
}
