/*
 * Runs one setup mission of the heist as a per-frame state machine. The script host calls onTick
 * every tick, and it branches on the static stage counter (1 to 3) and on the setup flag array,
 * which keeps each spawn or announcement to a single run. In stage 1 the player goes to a marked
 * spot, which spawns a target ped and its car. In stage 2 the target drives off while the player
 * must follow within a distance band, and an armed group spawns near the destination; pressing Z
 * at the parking spot moves the mission to stage 3, where the player returns to the contact. Start
 * or Continue must run before the mission is active because they allocate the flags, and Stop
 * deletes the spawned entities and blips and clears the mission flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using GTA;
using GTA.Math;
using GTA.Native;

public class DaddysLittleGirl_S1 : Script
{
    /// <summary>
    /// Current phase, 1 to 3. Start and Continue reset it to 1, onTick sets it to 2, and only
    /// onKeyUp sets it to 3.
    /// </summary>
    public static int stage = 1;
    public static Ped GangMember;
    public static Vehicle GangMemberCar;
    public static Blip GangMemberLocBlip;
    public static Blip ParkEndLocBlip;
    public static Vector3 GangMemberLoc = new Vector3(338.5849f, -1757.44f, 28.9741f);
    public static Vector3 EndLoc = new Vector3(58.60305f, -2623.299f, 5.23418f);
    public static Vector3 ParkEndLoc = new Vector3(75.50375f, -2605.126f, 5.23344f);
    /// <summary>
    /// One-shot flags, six entries allocated by Start or Continue. In order they mark: stage-1 blip
    /// shown, target spawned, drive task issued, target near the parking area, Z confirmed, return
    /// route set. The array is null until one of those methods runs.
    /// </summary>
    public static bool[] setup;
    /// <summary>
    /// Armed peds spawned near the end point. Stop deletes and clears them, so each run starts with
    /// an empty list.
    /// </summary>
    public static List<Ped> GangMembers = new List<Ped>();
    public static Vehicle DrugsTruck;
    /// <summary>
    /// Set while the player is wanted in stage 3, so the return instruction is shown again once the
    /// wanted level drops to zero.
    /// </summary>
    public static bool hasBeenWanted = false;

    /// <summary>
    /// Both handlers stay registered for the life of the script. The guards inside them decide
    /// whether a tick or key press does anything.
    /// </summary>
    public DaddysLittleGirl_S1()
    {
        Tick += onTick;
        KeyUp += onKeyUp;
    }

    private void onTick(object sender, EventArgs e)
    {
        // Nothing runs unless a mission is active and not already dead or failed. Every branch
        // below also needs CurrentSetup to be 1.
        if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
        {
            bool busted = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);

            // An arrest tears the mission down through Stop before the bust is reported. The
            // busted flag also keeps the rest of this tick from running mission logic.
            if (busted && MoreHeists.CurrentSetup == 1)
            {
                Stop();
                Utils.WasBusted();
            }

            if (MoreHeists.CurrentSetup == 1 && !busted)
            {
                // The current stage is passed with the death, and the trailing true sets this call
                // apart from the failure calls below, which pass false.
                if (Game.Player.Character.IsDead)
                {
                    RespawnHandler.PreventDeath();
                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "you_died"), true);
                }

                if (stage == 1)
                {
                    // setup[0] makes the blip and first subtitle appear once. The later checks on
                    // setup[0] depend on it already being true.
                    if (!setup[0])
                    {
                        GangMemberLocBlip = Utils.SpawnBlip(GangMemberLoc, BlipColor.Yellow, true);
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_1"), 1000000);
                        setup[0] = true;
                    }

                    // While the player has any wanted level, progress pauses and only the
                    // lose-the-cops subtitle is shown.
                    if (Game.Player.WantedLevel <= 0)
                    {
                        // The player must be within 5 units of GangMemberLoc. The target is then
                        // spawned about 54 units away (dx 20, dy 50), and setup[1] keeps this from
                        // repeating.
                        if(Utils.DistanceBetween(Game.Player.Character, GangMemberLoc) < 5 && !setup[1] && setup[0])
                        {
                            if (Game.Player.WantedLevel <= 0)
                            {
                                GangMemberLocBlip.Remove();
                                GangMember = Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(358.5227f, -1807.578f, 28.97188f), 30.78116f);
                                GangMember.AddBlip();
                                GangMemberCar = Utils.SpawnCar(VehicleHash.Baller2, new Vector3(361.6082f, -1804.664f, 29.06904f), 41.07811f);
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_2"), 1000000);
                                setup[1] = true;
                                stage = 2;
                            }
                            else
                            {
                                RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_3"), false);
                            }
                        }
                        else
                        {
                            // While the player is still away, the subtitle and the marker at
                            // GangMemberLoc are reissued every tick.
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_1"), 1000000);
                            Function.Call(Hash.DRAW_MARKER, 2, GangMemberLoc.X, GangMemberLoc.Y, GangMemberLoc.Z, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                        }
                    }
                    else
                    {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                    }
                }
                else if (stage == 2)
                {
                    if (Game.Player.WantedLevel <= 0)
                    {
                        if (!setup[2] && setup[1])
                        {
                            // This runs only once, through setup[2]. It seats the target as driver
                            // and gives a long-range drive to EndLoc at speed 15, with the final
                            // driving-style number passed as is.
                            GangMember.Task.WarpIntoVehicle(GangMemberCar, VehicleSeat.Driver);
                            Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, GangMember, GangMemberCar, EndLoc.X, EndLoc.Y, EndLoc.Z, 15f, 786603);

                            setup[2] = true;
                        }

                        if (!setup[3] && setup[2])
                        {
                            // The distance is recomputed every tick and drives every band check
                            // below.
                            float dist = Utils.DistanceBetween(Game.Player.Character, GangMember);

                            // The player is spotted, and the mission fails, if the target ducks,
                            // aims from cover or is injured, or if the player sounds the horn
                            // within 25 units.
                            if (GangMember.IsDucking || GangMember.IsAimingFromCover || GangMember.IsInjured || (Game.Player.IsPressingHorn && dist < 25))
                            {
                                MoreHeists.IsDeadOrFailed = true;
                                RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_4"), false);
                            }
                            else if (GangMember.IsInVehicle())
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_5"), 1000000);

                                // The distance bands work as follows: 7 or less fails, above 7 up
                                // to 15 gives a too-close notice, and above 175 fails. Between 125
                                // and 175 a warning is shown and the blip flashes. For example, a
                                // distance of 140 gives the warning and flashing, and 60 is quiet.
                                if (dist <= 15 && dist > 7)
                                {
                                    UI.Notify(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_6"));
                                }
                                else if (dist <= 7)
                                {
                                    MoreHeists.IsDeadOrFailed = true;
                                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_7"), false);
                                }
                                else if (dist <= 175)
                                {
                                    if (dist >= 125)
                                    {
                                        UI.Notify(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_8"));
                                        GangMember.CurrentBlip.IsFlashing = true;
                                    }
                                    else
                                    {
                                        // Flashing stops once the player is back under 125 units.
                                        if (GangMember.CurrentBlip.IsFlashing)
                                        {
                                            GangMember.CurrentBlip.IsFlashing = false;
                                        }

                                        // Once the target is within 200 units of ParkEndLoc, the
                                        // truck and three peds spawn. The DrugsTruck null/Exists
                                        // check stops them from spawning again on later ticks.
                                        if(Utils.DistanceBetween(GangMember, ParkEndLoc) < 200)
                                        {
                                            if(DrugsTruck == null || !DrugsTruck.Exists())
                                            {
                                                DrugsTruck = Utils.SpawnCar(VehicleHash.Mule3, new Vector3(33.27094f, -2649.274f, 6.005086f), 265.5266f);
                                                GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(64.46942f, -2627.743f, 6.156404f), 358.2206f));
                                                GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(56.23449f, -2663.996f, 6.006896f), 215.1404f));
                                                GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(57.45918f, -2665.563f, 6.007226f), 30.274f));

                                                foreach (Ped p in GangMembers)
                                                {
                                                    // Each new ped's weapons are replaced by an assault
                                                    // rifle with 3000 rounds.
                                                    p.Weapons.RemoveAll();
                                                    p.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true);
                                                }
                                            }
                                        }

                                        // Within 25 units of ParkEndLoc, the parking blip is
                                        // created. setup[3] then skips this whole following block,
                                        // so the blip is made only once.
                                        if (Utils.DistanceBetween(GangMember, ParkEndLoc) < 25)
                                        {
                                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_9"), 1000000);
                                            ParkEndLocBlip = Utils.SpawnBlip(ParkEndLoc, BlipColor.Yellow, true);
                                            setup[3] = true;
                                        }
                                    }
                                }
                                else
                                {
                                    MoreHeists.IsDeadOrFailed = true;
                                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_4"), false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Being wanted at any point in stage 2 sends the failure message to
                        // RespawnHandler every tick. This path leaves IsDeadOrFailed unchanged.
                        RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_3"), false);
                    }

                    // This applies after the target nears the parking area and before Z is
                    // pressed. The car freezes only when it is within 5 units of EndLoc and the
                    // player is within 10 of ParkEndLoc; otherwise the parking marker is redrawn.
                    if (!setup[4] && setup[3])
                    {
                        if (Game.Player.WantedLevel <= 0)
                        {
                            if (Utils.DistanceBetween(GangMember, EndLoc) <= 5 && Utils.DistanceBetween(Game.Player.Character, ParkEndLoc) <= 10)
                            {
                                GangMemberCar.FreezePosition = true;
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_11"), 1000000);
                            }
                            else
                            {
                                Function.Call(Hash.DRAW_MARKER, 2, ParkEndLoc.X, ParkEndLoc.Y, ParkEndLoc.Z, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                            }
                        }
                        else
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                        }
                    }
                }
                else if (stage == 3)
                {
                    // This spawns the truck and three peds only while setup[3] is false, then sets
                    // it. These peds do not get the weapon swap done in stage 2.
                    if (!setup[3])
                    {
                        DrugsTruck = Utils.SpawnCar(VehicleHash.Mule3, new Vector3(33.27094f, -2649.274f, 6.005086f), 265.5266f);
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(64.46942f, -2627.743f, 6.156404f), 358.2206f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(56.23449f, -2663.996f, 6.006896f), 215.1404f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(57.45918f, -2665.563f, 6.007226f), 30.274f));

                        setup[3] = true;
                    }

                    if (Game.Player.WantedLevel <= 0)
                    {
                        // The flag set in the wanted branch below brings back the instruction
                        // subtitle once, after the cops are lost.
                        if (hasBeenWanted)
                        {
                            hasBeenWanted = false;
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_12"), 1000000);
                        }

                        // This runs once after the Z confirmation. It removes the target and its
                        // car, then points the player to the contact with a yellow blip and route.
                        if (!setup[5] && setup[4])
                        {
                            // The null and Exists checks skip entities that were never created or
                            // are already gone.
                            if (GangMember != null && GangMember.Exists())
                            {
                                GangMember.CurrentBlip.Remove();
                                GangMember.Delete();
                            }

                            if (GangMemberCar != null && GangMemberCar.Exists())
                            {
                                GangMemberCar.Delete();
                            }

                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_1_Mission", "setup_1_mission_12"), 1000000);

                            MoreHeists.Lester.AddBlip();
                            MoreHeists.Lester.CurrentBlip.Color = BlipColor.Yellow;
                            MoreHeists.Lester.CurrentBlip.ShowRoute = true;

                            setup[5] = true;
                        }

                        // Within 5 units of the contact, Stop runs before progress is saved. It
                        // clears InMission, so later ticks leave this branch alone.
                        if (Utils.DistanceBetween(Game.Player.Character, MoreHeists.Lester) < 5)
                        {
                            RespawnHandler.FakeHeistSuccess("Setup: Observe");
                            Stop();
                            Utils.SaveHeistProgress(1, 2);
                        }
                    }
                    else
                    {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                        hasBeenWanted = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Z is the only way to set setup[4] and reach stage 3. It takes effect only in stage 2, after
    /// the target has reached the parking area and before confirmation.
    /// </summary>
    void onKeyUp(object sender, KeyEventArgs e)
    {
        if(e.KeyCode == Keys.Z)
        {
            if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed && MoreHeists.CurrentSetup == 1)
            {
                if (stage == 2)
                {
                    if (!setup[4] && setup[3])
                    {
                        ParkEndLocBlip.Remove();

                        setup[4] = true;
                        stage = 3;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the stage and allocates fresh flags. Spawned entities are not touched here; Stop
    /// handles them.
    /// </summary>
    public static void Start()
    {
        stage = 1;
        setup = new bool[6];
    }

    /// <summary>
    /// Does the same work as Start, so a continued setup 1 restarts from stage 1.
    /// </summary>
    public static void Continue()
    {
        stage = 1;
        setup = new bool[6];
    }

    /// <summary>
    /// Clears the mission flags first, so the onTick guard fails from the next frame. Then each
    /// spawned entity and blip is deleted if it still exists.
    /// </summary>
    public static void Stop()
    {
        Game.MissionFlag = false; MoreHeists.InMission = false;

        if (GangMember != null && GangMember.Exists())
        {
            GangMember.CurrentBlip.Remove();
            GangMember.Delete();
        }

        if (GangMemberCar != null && GangMemberCar.Exists())
        {
            GangMemberCar.Delete();
        }

        if (DrugsTruck != null && DrugsTruck.Exists())
        {
            DrugsTruck.Delete();
        }

        // Gang members are deleted with no Exists check, and the list is then emptied so repeated
        // spawns do not pile up across runs.
        foreach (Ped ped in GangMembers)
        {
            ped.Delete();
        }
        GangMembers.Clear();

        if (GangMemberLocBlip != null && GangMemberLocBlip.Exists())
        {
            GangMemberLocBlip.Remove();
        }

        if (ParkEndLocBlip != null && ParkEndLocBlip.Exists())
        {
            ParkEndLocBlip.Remove();
        }

        // The contact's blip is added in stage 3 and removed here if present.
        if(MoreHeists.Lester.CurrentBlip != null && MoreHeists.Lester.CurrentBlip.Exists())
        {
            MoreHeists.Lester.CurrentBlip.Remove();
        }
    }
}
