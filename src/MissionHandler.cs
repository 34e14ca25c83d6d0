/*
 * Sends heist lifecycle calls to the mission class for the current setup, and plays the contact's
 * briefing. StartHeist and ContinueHeist call a class's Start, then raise the game mission flag
 * and MoreHeists.InMission, save, and clear PressedOnce; EndHeist calls the matching Stop.
 * Dispatch covers heist 1 with setups 1 to 5, and any other value starts or stops no class.
 * MissionConversation blocks its calling script with Script.Wait between subtitles, inside a pair
 * of door-state calls.
 */
using GTA.Native;
using GTA;
using GTA.Math;

/*
    Code Organization

    DaddysLittleGirl_S1 = Mission Stage 1
    DaddysLittleGirl_S2 = Mission Stage 2
    DaddysLittleGirl_S3 = Mission Stage 3
    DaddysLittleGirl_S4 = Mission Stage 4
    DaddysLittleGirl_Finale = Mission Finale
*/

public class MissionHandler : Script
{
    /// <summary>
    /// Uses PickedHeist and always begins at setup 1 of heist 1. For any other value no class is
    /// started, but the flags below are still set and saved.
    /// </summary>
    public static void StartHeist()
    {
        int selected = MoreHeists.PickedHeist;
        if (selected == 1)
        {
            DaddysLittleGirl_S1.Start();
        }

        // These two flags are what the setup classes' tick handlers check. The Start call above
        // must come first, because in setup 1 it allocates the flag array the tick reads.
        Game.MissionFlag = true;
        MoreHeists.InMission = true;

        // Saving happens after the flags are set. PressedOnce is then reset so the next press is
        // handled fresh.
        MoreHeists.Save();
        MoreHeists.PressedOnce = false;
    }

    /// <summary>
    /// Picks the class from StartedHeist and then CurrentSetup. For example, StartedHeist 1 and
    /// CurrentSetup 3 run DaddysLittleGirl_S3.Start. Setup 1 is reached through Start, not
    /// Continue.
    /// </summary>
    public static void ContinueHeist()
    {
        int selected = MoreHeists.StartedHeist;
        if (selected == 1)
        {
            selected = MoreHeists.CurrentSetup;

            if (selected == 1)
            {
                DaddysLittleGirl_S1.Start();
            }
            else if (selected == 2)
            {
                DaddysLittleGirl_S2.Start();
            }
            else if (selected == 3)
            {
                DaddysLittleGirl_S3.Start();
            }
            else if (selected == 4)
            {
                DaddysLittleGirl_S4.Start();
            }
            else if (selected == 5)
            {
                DaddysLittleGirl_Finale.Start();
            }
        }

        // Follows the same flag, save and reset order as StartHeist, so both entry points leave
        // the same global state.
        Game.MissionFlag = true;
        MoreHeists.InMission = true;

        MoreHeists.Save();
        MoreHeists.PressedOnce = false;
    }

    /// <summary>
    /// Acts only when StartedHeist is 1, calling Stop on the class for CurrentSetup. For setup 1,
    /// that Stop also clears InMission and the game mission flag.
    /// </summary>
    public static void EndHeist()
    {
        if(MoreHeists.StartedHeist == 1)
        {
            int selected = MoreHeists.CurrentSetup;

            if (selected == 1)
            {
                DaddysLittleGirl_S1.Stop();
            }
            else if (selected == 2)
            {
                DaddysLittleGirl_S2.Stop();
            }
            else if (selected == 3)
            {
                DaddysLittleGirl_S3.Stop();
            }
            else if (selected == 4)
            {
                DaddysLittleGirl_S4.Stop();
            }
            else if (selected == 5)
            {
                DaddysLittleGirl_Finale.Stop();
            }
        }
    }

    /// <summary>
    /// Plays the briefing for the current setup as timed subtitles. It returns only after every
    /// Wait has passed.
    /// </summary>
    public static void MissionConversation()
    {
        // Sets the nearest door of this type at this position before the dialogue. The same hash
        // and coordinates are used again at the end with the boolean arguments flipped.
        Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f, -1720.712f, 54.68078f, true, 0, true);

        if (MoreHeists.StartedHeist == 1)
        {
            int selected = MoreHeists.CurrentSetup;

            if (selected == 1)
            {
                // A quote opens on a part_1 line and closes on the last part, so split lines read
                // as one quoted sentence. Each 100000 ms subtitle is replaced by the next one, so
                // the Waits set the pace. The waits for setup 1 total 32700 ms.
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_1", "setup_1_line_1") + "'", 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_1", "setup_1_line_2_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_1", "setup_1_line_2_part_2") + "'", 100000);
                Script.Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_1", "setup_1_line_3_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_1", "setup_1_line_3_part_2"), 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_1", "setup_1_line_4_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_1", "setup_1_line_4_part_2"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_1", "setup_1_line_4_part_3") + "'", 100000);
                Script.Wait(3000);
                // This final line lasts only 2000 ms against a 3500 ms wait, so it clears before
                // the method moves on.
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_1", "setup_1_line_5") + "'", 2000);
                Script.Wait(3500);
            }
            else if (selected == 2)
            {
                // Setup 2 uses the same pattern, with waits totalling 37700 ms. Its last subtitle
                // lasts 1500 ms against a 3000 ms wait.
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_1") + "'", 100000);
                Script.Wait(3600);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_2_part_1"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_2", "setup_2_line_2_part_2") + "'", 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_3_part_1"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_2", "setup_2_line_3_part_2") + "'", 100000);
                Script.Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_4_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_2", "setup_2_line_4_part_2") + "'", 100000);
                Script.Wait(2500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_5_part_1"), 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_2", "setup_2_line_5_part_2") + "'", 100000);
                Script.Wait(3300);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_2", "setup_2_line_6_part_1"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_2", "setup_2_line_6_part_2") + "'", 1500);
                Script.Wait(3000);
            }
            else if (selected == 3)
            {
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_1_part_1"), 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_1_part_2") + "'", 100000);
                Script.Wait(2800);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_2_part_1"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_2_part_2") + "'", 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_3_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_3_part_2") + "'", 100000);
                Script.Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_4_part_1"), 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_4_part_2") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_5_part_1"), 100000);
                Script.Wait(3700);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_5_part_2"), 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_5_part_3") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_3", "setup_3_line_6_part_1"), 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_3", "setup_3_line_6_part_2") + "'", 100000);
                Script.Wait(3500);
            }
            else if (selected == 4)
            {
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_1") + "'", 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_4", "setup_4_line_2_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_4", "setup_4_line_2_part_2") + "'", 100000);
                Script.Wait(2800);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_3_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_4", "setup_4_line_3_part_2") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_4_part_1"), 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Setup_4", "setup_4_line_4_part_2") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_5") + "'", 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_6") + "'", 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Setup_4", "setup_4_line_7") + "'", 100000);
                Script.Wait(4000);
            }
            else if (selected == 5)
            {
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_1") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_2") + "'", 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_3") + "'", 100000);
                Script.Wait(4000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_4_part_1"), 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Finale", "finale_line_4_part_2") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_5") + "'", 100000);
                Script.Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_6_part_1"), 100000);
                Script.Wait(3800);
                UI.ShowSubtitle("Lester - " + MoreHeists.locale.getLang("Finale", "finale_line_6_part_2") + "'", 100000);
                Script.Wait(3200);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_7") + "'", 100000);
                Script.Wait(3600);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Finale", "finale_line_8") + "'", 100000);
                Script.Wait(3600);
                // The payout shares are fixed text, not computed. The notification is shown with
                // no Wait after it, so the door call follows at once.
                UI.Notify("~g~Payout:~w~\n\nLester: 10%\nTrevor: 12.5%\nFranklin: 12.5%\nMichael: 55%");
            }
        }

        // This sits outside the StartedHeist check, so the door is reset for any heist value,
        // including ones that played no dialogue.
        Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f, -1720.712f, 54.68078f, false, 0, false);
    }
}
