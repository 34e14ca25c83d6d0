/*
 * Static helpers for the heist scripts: title lookups, distance checks, spawning of peds, cars and
 * blips, phone-style notifications and the first-run introduction. Several helpers read or write
 * static state on MoreHeists, such as progress fields, the locale, the bodyguard list and Lester.
 * WasBusted and FirstRun call Wait, so they hold up the calling script for many seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;

public class Utils : Script
{
    /// <summary>
    /// Together with InHouse, these flags record how far the introduction has got, so that repeated
    /// calls to FirstRun do not replay a stage that has already run.
    /// </summary>
    public static Boolean AtDoor;
    public static Boolean InHouse;
    /// <summary>
    /// Holds the script camera used during the introduction. It is replaced once and destroyed at
    /// the end.
    /// </summary>
    public static Camera camera;

    //returns the title of the currently started heist
    public static string GetHeistTitle(int startedheist)
    {
        // Any heist number other than 1 returns the empty string.
        var result = "";

        if (startedheist == 1)
        {
            result = "Daddy's Little Girl";
        }

        return result;
    }

    //returns the title of the currently started setup mission
    public static string GetSetupTitle(int startedheist, int setupmission)
    {
        var result = "";

        // Only heist 1 has setup titles. Setup numbers outside 1–5, or any other heist, leave the
        // result empty.
        if (startedheist == 1)
        {
            switch(setupmission)
            {
                case 1:
                    result = "Observe";
                    break;
                case 2:
                    result = "SWAT";
                    break;
                case 3:
                    result = "Insurgent";
                    break;
                case 4:
                    result = "Buzzard";
                    break;
                case 5:
                    result = "Finale";
                    break;
            }
        }

        return result;
    }

    //saves the currently selected setup mission
    public static void SaveHeistProgress(int started, int setup)
    {
        // Both fields are set before Save, so the saved data matches the new progress. The game
        // autosave follows.
        MoreHeists.StartedHeist = started;
        MoreHeists.CurrentSetup = setup;
        MoreHeists.Save();
        Game.DoAutoSave();
    }

    public static float DistanceBetween(Ped player, Vector3 location)
    {
        // Reads the ped's world position through the native rather than a property, then measures
        // a straight-line distance to the target.
        Vector3 playerpos = Function.Call<Vector3>(Hash.GET_ENTITY_COORDS, player, true);

        return World.GetDistance(playerpos, location);
    }

    public static float DistanceBetween(Ped player, Ped guy)
    {
        Vector3 playerpos = Function.Call<Vector3>(Hash.GET_ENTITY_COORDS, player, true);
        Vector3 areapos = Function.Call<Vector3>(Hash.GET_ENTITY_COORDS, guy, true);

        return World.GetDistance(playerpos, areapos);
    }

    //little bit shortened ped spawning
    public static Ped SpawnPed(Model pedname, Vector3 location, float heading, Boolean friendly = false)
    {
        var pedObject = World.CreatePed(pedname, location);
        pedObject.Heading = heading;

        // When friendly is true, IsEnemy is not touched, so the ped keeps whatever value the game
        // gave it.
        if(!friendly)
        {
            pedObject.IsEnemy = true;
        }

        return pedObject;
    }

    //and spawning a car
    public static Vehicle SpawnCar(Model carname, Vector3 location, float heading)
    {
        var carObject = World.CreateVehicle(carname, location);
        carObject.Heading = heading;
        // Placing the car after setting its heading puts it on the ground surface instead of at
        // the exact Z of the given location.
        carObject.PlaceOnGround();

        return carObject;
    }

    public static Blip SpawnBlip(Vector3 location, BlipSprite sprite, BlipColor color, Boolean showroute)
    {
        var blipObject = World.CreateBlip(location);
        blipObject.Sprite = sprite;
        blipObject.Color = color;
        blipObject.ShowRoute = showroute;
        // Turning off the short-range flag keeps the blip on the map at any distance, not only
        // when the player is nearby.
        blipObject.IsShortRange = false;

        return blipObject;
    }

    /// <summary>
    /// This overload sets no sprite, so the blip keeps its default icon.
    /// </summary>
    public static Blip SpawnBlip(Vector3 location, BlipColor color, Boolean showroute)
    {
        var blipObject = World.CreateBlip(location);
        blipObject.Color = color;
        blipObject.ShowRoute = showroute;
        blipObject.IsShortRange = false;

        return blipObject;
    }

    public static Ped SpawnPaige()
    {
        // Spawned as friendly at a fixed spot and made invincible, so she is not marked as an
        // enemy and cannot be killed.
        Ped ped = Utils.SpawnPed(PedHash.Paige, new Vector3(689.5459f, -996.7783f, 23.33323f), 296.2981f, true);
        ped.IsInvincible = true;
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 0, 1, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 2, 1, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 3, 1, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 4, 1, 0, 0);
        // Blocking non-temporary events stops her from reacting to things around her and leaving
        // her spot.
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, ped, true);
        return ped;
    }

    public static void PutMasksOn(Ped Trevor, Ped Franklin)
    {
        // The player character, whoever that is, plays the same mask animation as the other two.
        // Each ped then gets its own variations for component slots 2 and 8.
        Game.Player.Character.Task.PlayAnimation("mp_masks@on_foot", "put_on_mask", 5.0f, 900, true, 100.0f); //facepiecers on players
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 2, 1, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 8, 23, 0, 0);
        Franklin.Task.PlayAnimation("mp_masks@on_foot", "put_on_mask", 5.0f, 900, true, 100.0f);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Franklin, 2, 0, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Franklin, 8, 4, 0, 0);
        Trevor.Task.PlayAnimation("mp_masks@on_foot", "put_on_mask", 5.0f, 900, true, 100.0f);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Trevor, 2, 1, 0, 0);
        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Trevor, 8, 6, 0, 0);
    }

    public static void WasBusted()
    {
        // Holds this script for 20 seconds before the failure text arrives.
        Wait(20000);

        Random rand = new Random();
        // The upper bound of Next is exclusive, so the roll is 1 to 5 and every case picks one of
        // the five busted texts.
        switch (rand.Next(1, 6))
        {
            case 1:
                SendText("CHAR_LESTER", "Lester", "Setup Failed", MoreHeists.locale.getLang("Player_Busted", "player_busted_text_1"));
                break;
            case 2:
                SendText("CHAR_LESTER", "Lester", "Setup Failed", MoreHeists.locale.getLang("Player_Busted", "player_busted_text_2"));
                break;
            case 3:
                SendText("CHAR_LESTER", "Lester", "Setup Failed", MoreHeists.locale.getLang("Player_Busted", "player_busted_text_3"));
                break;
            case 4:
                SendText("CHAR_LESTER", "Lester", "Setup Failed", MoreHeists.locale.getLang("Player_Busted", "player_busted_text_4"));
                break;
            case 5:
                SendText("CHAR_LESTER", "Lester", "Setup Failed", MoreHeists.locale.getLang("Player_Busted", "player_busted_text_5"));
                break;
        }
    }

    public static void SendText(string character, string name, string title, string text)
    {
        GTA.Native.Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        GTA.Native.Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        // The character string is passed both as the texture dictionary and as the texture name
        // for the notification picture.
        GTA.Native.Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, character, character, 0, 1, name, title);
        GTA.Native.Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, true, true);
        // The ticker is posted before the message tone plays.
        GTA.Native.Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Text_Arrive_Tone", "Phone_Soundset_Michael", 1);
    }
    /// <summary>
    /// Creates an armed, fully accurate bodyguard in the player's relationship group and group. It
    /// gives the guard a small blue blip, adds it to MoreHeists.BodyguardList and makes it join the
    /// player's fight or vehicle if the player is in one.
    /// </summary>
    public static Ped BodyguardSpawner(PedHash model, Vector3 location, float heading, bool invincible, WeaponHash weapon, WeaponHash weapon2)
    {
        //Group number stuff
        int iPlayerGroup = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player.Handle);

        //Guard stuff
        Ped guard_ped = World.CreatePed(model, location);
        //tune up the bodyguard - fight each other, have a blip, infivinicle, increase accuracy, have armour and weapons, never slack off
        if (invincible)
        {
            guard_ped.IsInvincible = true;
        }
        else
        {
            guard_ped.IsInvincible = false;
        }

        // Each weapon comes with 2000 rounds. If weapon and weapon2 are the same, that weapon is
        // simply given twice.
        guard_ped.Weapons.Give(weapon, 2000, false, true);
        guard_ped.Weapons.Give(weapon2, 2000, false, true);
        // Sharing the player's relationship group means the guard treats the player's allies and
        // enemies the same way the player's character does.
        guard_ped.RelationshipGroup = Game.Player.Character.RelationshipGroup;
        guard_ped.CanBeTargetted = true;
        guard_ped.Accuracy = 100;
        guard_ped.Task.FightAgainstHatedTargets(50000f);
        // Keeping the task stops the guard from dropping the long fight task when other events
        // happen.
        guard_ped.AlwaysKeepTask = true;

        //Guard blip
        guard_ped.AddBlip();
        guard_ped.CurrentBlip.Color = BlipColor.Blue;
        guard_ped.CurrentBlip.Scale = 0.7f;

        //Guard group
        Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, guard_ped.Handle, iPlayerGroup);
        // The player is made group leader after the guard joins, so the guard follows the player.
        Function.Call(Hash.SET_PED_AS_GROUP_LEADER, Game.Player.Character.Handle, iPlayerGroup);

        //Adding ped to command later
        MoreHeists.BodyguardList.Add(guard_ped);

        if(Game.Player.Character.IsInCombat)
        {
            // Guards spawned in the middle of a fight are ordered straight into timed combat
            // instead of waiting for the general fight task to pick up targets.
            Function.Call(Hash.TASK_COMBAT_HATED_TARGETS_AROUND_PED_TIMED, guard_ped, 50000, 0);
        }

        if(Game.Player.Character.IsInVehicle())
        {
            // VehicleSeat.Any lets the guard take any free seat in the player's current vehicle.
            guard_ped.Task.EnterVehicle(Game.Player.Character.CurrentVehicle, VehicleSeat.Any);
        }

        return guard_ped;
    }

    /// <summary>
    /// First Run stuff
    /// </summary>
    public static void FirstRun()
    {
        // The introduction runs only while the tutorial is not done, after the message has been
        // received, and while the player is Michael.
        if (!MoreHeists.DoneTutorial && MoreHeists.GotMessage && Game.Player.Character.Model == PedHash.Michael)
        {
            if(!AtDoor)
            {
                    // While the player is more than 0.5 units from the door, this call only draws
                    // a marker there. Coming within 0.5 units starts the doorstep dialogue.
                    if (DistanceBetween(Game.Player.Character, MoreHeists.LesterHomeDoor) > 0.5)
                    {
                        Function.Call(Hash.DRAW_MARKER, 2, MoreHeists.LesterHomeDoor.X, MoreHeists.LesterHomeDoor.Y, MoreHeists.LesterHomeDoor.Z, 0.0, 0.0, 0.0, 180.0, 0.0, 0.0, 0.5, 0.5, 0.5, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                    }
                    else
                    {
                        // AtDoor is set first, so this stage never plays twice, even though the
                        // Waits below keep control here for about nine seconds.
                        AtDoor = true;
                        // The player is frozen for the first two lines so they cannot walk away
                        // mid-dialogue.
                        Game.Player.Character.FreezePosition = true;
                        UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_1") + "'", 100000);
                        Wait(3000);
                        UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_2") + "'", 100000);
                        Wait(4000);
                        // The nearest door of this type near Lester's door is set with its locked
                        // argument false, before the player can move again.
                        Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f, -1720.712f, 54.68078f, false, 0, false);
                        Game.Player.Character.FreezePosition = false;
                        UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_3") + "'", 2000);
                        Wait(2000);
                    }
            }

            // The second stage needs the player within 1.0 unit of a point inside the house, after
            // the door stage, and only once. Setting InHouse right away blocks a replay.
            if (DistanceBetween(Game.Player.Character, new Vector3(1274.592f, -1715.400f, 54.771460f)) < 1.0 && AtDoor && !InHouse)
            {
                InHouse = true;

                // The door state is set again on entering, with the same arguments as at the
                // doorstep.
                Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f, -1720.712f, 54.68078f, false, 0, false);

                // Each subtitle is given a very long duration and is replaced by the next one. The
                // Wait after it sets how long it stays on screen.
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_4") + "'", 100000);
                Wait(3200);
                UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_5") + "'", 100000);
                Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_6") + "'", 100000);
                Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_7") + "'", 100000);
                Wait(6000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_8") + "'", 100000);
                Wait(5000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_9_part_1") + "'", 100000);
                Wait(4000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_9_part_2") + "'", 100000);
                Wait(5000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_10") + "'", 100000);
                Wait(4000);
                UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_11") + "'", 100000);
                Wait(3500);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_12") + "'", 100000);
                Wait(3500);
                UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_13") + "'", 100000);
                Wait(3800);
                UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_14") + "'", 100000);
                Wait(5000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_15") + "'", 100000);
                Wait(4000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_16") + "'", 100000);
                Wait(3200);
                UI.ShowSubtitle("Michael - '" + MoreHeists.locale.getLang("Introduction", "intro_line_17") + "'", 100000);
                Wait(3000);
                UI.ShowSubtitle("Lester - '" + MoreHeists.locale.getLang("Introduction", "intro_line_18") + "'", 3000);
                Wait(3000);

                //Move player in front of desk, create camera and show popup about selecting setup mission
                Game.Player.Character.Position = new Vector3(1276.48f, -1724.021f, 54.65495f);
                Game.Player.Character.Heading = 200.698f;
                GTA.Native.Function.Call(GTA.Native.Hash.SET_PLAYER_CONTROL, Game.Player, false, 0);
                GTA.Native.Function.Call(GTA.Native.Hash.DISPLAY_RADAR, false);
                // For example, the camera sits at the desk spot plus (12, −7, 7), which is
                // (1288.48, −1731.021, 61.65495), tilted −20 on X and turned 50 on Z, with a
                // 50-degree field of view.
                camera = World.CreateCamera(new Vector3(1276.48f, -1724.021f, 54.65495f) + new Vector3(12.0f, -7.0f, 7.0f), new Vector3(-20.0f, 0.0f, 50.0f), 50.0f);
                World.RenderingCamera = camera;

                UI.Notify(MoreHeists.locale.getLang("Introduction", "intro_popup_1"));

                Wait(10000);

                // The first camera is destroyed before the second is made, because the camera
                // field holds only one camera. The new one sits at (1276.969, −1711.198,
                // 55.37145).
                camera.Destroy();
                camera = World.CreateCamera(new Vector3(1275.469f, -1710.698f, 54.77145f) + new Vector3(1.5f, -0.5f, 0.6f), new Vector3(-10.0f, 0.0f, 65.0f), 50.0f);
                World.RenderingCamera = camera;

                UI.Notify(MoreHeists.locale.getLang("Introduction", "intro_popup_2"));

                Wait(10000);

                GTA.Native.Function.Call(GTA.Native.Hash.SET_PLAYER_CONTROL, Game.Player, true, 0);
                GTA.Native.Function.Call(GTA.Native.Hash.DISPLAY_RADAR, true);
                // Rendering goes back to the gameplay camera before the script camera is
                // destroyed, so the view never points at a camera that no longer exists.
                World.RenderingCamera = null;
                camera.Destroy();

                MoreHeists.Lester.Heading = 125f;
                // Setting DoneTutorial makes the opening check fail on later calls, and Save runs
                // after it so the saved data shows the finished tutorial.
                MoreHeists.DoneTutorial = true;
                MoreHeists.Save();
            }
        }
    }
}
